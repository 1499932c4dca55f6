/*
 * Registers Mapster mappings from the add and update inputs to the SysFileObject entity, and from
 * that entity to its output, matching members by name.
 */
using Mapster;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    public class SysFileObjectMapper : IRegister
    {
        public void Register(TypeAdapterConfig config)
        {
            config.ForType<AddSysFileObjectInput, SysFileObject>();
            config.ForType<UpdateSysFileObjectInput, SysFileObject>();
            config.ForType<SysFileObject, SysFileObjectOutput>();
        }
    }
}
