namespace Norlavo.SYS.Core;

/// <summary>
/// 租户类型：公共库的租户或自己的数据库（DbSet:SaaSPrefix + ShortCode）
/// </summary>
public enum TenantTypeEnum
{
    Public = 0,
    OwnDb = 1,
}
