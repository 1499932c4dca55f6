/*
 * Registers Mapster mappings from the add and edit inputs to WYSImportRule and from it to the
 * output, by default name matching.
 */
using Mapster;
using Norlavo.SYS.Core.Entity;

namespace Norlavo.SYS.Application
{
    public class WYSImportRuleMapper : IRegister
    {
        public void Register(TypeAdapterConfig config)
        {
            config.ForType<AddWYSImportRuleInput, WYSImportRule>();
            config.ForType<UpdateWYSImportRuleInput, WYSImportRule>();
            config.ForType<WYSImportRule, WYSImportRuleOutput>();
        }
    }
}
