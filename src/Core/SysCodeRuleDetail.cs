/*
 * Parts are joined by PartOrder within one SysCodeRuleMain; for serial parts SerialNumber is the
 * running counter and LastResetDate records the last reset under SerialResetType.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 编码规则明细：固定值、日期格式或流水号（PartValue 为起始值）；流水号可按周期重置
/// </summary>
public class SysCodeRuleDetail : EntityTenant
{
    public long SysCodeRuleMainId { get; set; }

    /// <summary>拼接顺序</summary>
    public int PartOrder { get; set; }

    public PartType PartType { get; set; }

    public string PartValue { get; set; }

    /// <summary>流水号长度（左补 0）</summary>
    public int SerialNumberLength { get; set; }

    public SerialResetType SerialResetType { get; set; }

    /// <summary>当前流水号</summary>
    public int SerialNumber { get; set; }

    public DateTime? LastResetDate { get; set; }
}
