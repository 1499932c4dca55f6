namespace Norlavo.SYS.Core;

/// <summary>
/// 产品
/// </summary>
public class SysProduct : EntityTenant
{
    /// <summary>编码</summary>
    public string Code { get; set; }
}
