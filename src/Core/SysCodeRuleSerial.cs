/*
 * Counter row keyed by rule and SerialName, so one rule can keep several separate running numbers.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 按名称计数的流水（含按周期隔离的流水）
/// </summary>
public class SysCodeRuleSerial : EntityTenant
{
    public long SysCodeRuleMainId { get; set; }

    public string SerialName { get; set; }

    public int SerialNumber { get; set; }

    public DateTime? LastResetDate { get; set; }
}
