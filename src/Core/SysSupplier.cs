namespace Norlavo.SYS.Core;

/// <summary>
/// 供应商
/// </summary>
public class SysSupplier : EntityTenant
{
    /// <summary>编码</summary>
    public string Code { get; set; }
}
