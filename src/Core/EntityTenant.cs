namespace Norlavo.SYS.Core;

/// <summary>
/// 租户实体基类：新增时 TenantId 为空则取当前用户的租户，更新不改它；查询只见当前用户租户的行
/// </summary>
public abstract class EntityTenant : EntityBase
{
    /// <summary>租户Id</summary>
    public virtual long? TenantId { get; set; }
}
