namespace Norlavo.SYS.Core;

/// <summary>
/// 箱规
/// </summary>
public class SysCaseRule : EntityTenant
{
    public string Name { get; set; }
}
