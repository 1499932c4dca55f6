/*
 * Registers Mapster mappings from the add and update inputs to the WYSImportRuleDefine entity, and
 * from that entity to its output type.
 */
using Norlavo.SYS.Core.Entity;
using Mapster;

namespace Norlavo.SYS.Application
{
    public class WYSImportRuleDefineMapper : IRegister
    {
        public void Register(TypeAdapterConfig config)
        {
            // No custom rules follow, so members map by matching names.
            config.ForType<AddWYSImportRuleDefineInput, WYSImportRuleDefine>();
            config.ForType<UpdateWYSImportRuleDefineInput, WYSImportRuleDefine >();
            config.ForType<WYSImportRuleDefine, WYSImportRuleDefineOutput>();
        }
    }
}
