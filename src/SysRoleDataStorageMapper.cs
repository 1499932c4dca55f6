/*
 * Registers Mapster mappings from the add and update inputs to SysRoleDataStorage, and from that
 * entity to its output, matching members by name.
 */
using Mapster;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    public class SysRoleDataStorageMapper : IRegister
    {
        public void Register(TypeAdapterConfig config)
        {
            config.ForType<AddSysRoleDataStorageInput, SysRoleDataStorage>();
            config.ForType<UpdateSysRoleDataStorageInput, SysRoleDataStorage>();
            config.ForType<SysRoleDataStorage, SysRoleDataStorageOutput>();
        }
    }
}
