namespace Norlavo.SYS.Core;

/// <summary>
/// 客户
/// </summary>
public class SysCustomer : EntityTenant
{
    /// <summary>编码</summary>
    public string Code { get; set; }
}
