namespace Norlavo.SYS.Core;

/// <summary>
/// 产品分类
/// </summary>
public class SysProductCategory : EntityTenant
{
}
