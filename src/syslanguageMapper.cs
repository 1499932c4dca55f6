/*
 * Registers Mapster mappings from the add and update inputs to the syslanguage entity, and from
 * that entity to syslanguageOutput, matching members by name.
 */
using Mapster;
using Norlavo.SYS.Core.Entity;

namespace Norlavo.SYS.Application
{
    public class syslanguageMapper : IRegister
    {
        public void Register(TypeAdapterConfig config)
        {
            config.ForType<AddsyslanguageInput, syslanguage>();
            config.ForType<UpdatesyslanguageInput, syslanguage>();
            config.ForType<syslanguage, syslanguageOutput>();
        }
    }
}
