/*
 * Registers Mapster mappings from the add and edit request types onto the sysExeSqlPool entity,
 * and from that entity to the output shape.
 */
using Mapster;
using Norlavo.SYS.Core.Entity;

namespace Norlavo.SYS.Application
{
    public class sysExeSqlPoolMapper : IRegister
    {
        public void Register(TypeAdapterConfig config)
        {
            config.ForType<AddsysExeSqlPoolInput, sysExeSqlPool>();
            config.ForType<UpdatesysExeSqlPoolInput, sysExeSqlPool>();

            config.ForType<sysExeSqlPool, sysExeSqlPoolOutput>();
        }
    }
}
