namespace Norlavo.SYS.Core;

/// <summary>
/// 租户类型：公共库的租户（各处代码的不同写法是同一个值的别名）或自己的数据库（DbSet:SaaSPrefix + ShortCode）
/// </summary>
public enum TenantTypeEnum
{
    Public = 0, 公共库 = 0, PublicDb = 0, PUBLIC = 0, Zero = 0, Locl = 0, OpenMultiTenant = 0,
    OwnDb = 1,
}
