/*
 * One packaging unit of a case rule, linked by SysCaseRuleId, with its case id, code, name and
 * decimal conversion factor.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 箱规明细：一个包装单位及其换算系数
/// </summary>
public class SysCaseRuleDetail : EntityTenant
{
    public long SysCaseRuleId { get; set; }

    /// <summary>换算系数</summary>
    public decimal ConversionFactor { get; set; }

    public long WysCaseNameId { get; set; }

    public string CaseCode { get; set; }

    public string CaseName { get; set; }

    public string ExtendField { get; set; }
}
