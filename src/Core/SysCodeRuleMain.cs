/*
 * Code rule header, found by Code, owning SysCodeRuleDetail parts through SysCodeRuleMainId.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 编码规则：启用的规则按明细的顺序拼出编码
/// </summary>
public class SysCodeRuleMain : EntityTenant
{
    public string Code { get; set; }

    public string Name { get; set; }

    /// <summary>启用</summary>
    public bool Active { get; set; }
}
