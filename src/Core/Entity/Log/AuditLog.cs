/*
 * Stored audit entry combining what the caller describes with who acted, for which tenant and
 * when. It is a standalone class, not an EntityTenant, so it has no soft-delete flag and TenantId
 * is an ordinary column.
 */
namespace Norlavo.SYS.Core.Entity.Log;

/// <summary>
/// 审计日志（日志库）
/// </summary>
public class AuditLog
{
    public long Id { get; set; }

    /// <summary>事件类型（EventTypeEnum 的值）</summary>
    public int EventType { get; set; }

    /// <summary>业务</summary>
    public string Business { get; set; }

    /// <summary>实体名称</summary>
    public string EntityName { get; set; }

    /// <summary>描述</summary>
    public string Description { get; set; }

    /// <summary>新增的内容</summary>
    public string ChangAdd { get; set; }

    /// <summary>修改的内容</summary>
    public string ChangMid { get; set; }

    /// <summary>删除的内容</summary>
    public string ChangDel { get; set; }

    /// <summary>修改前的实体（JSON）</summary>
    public string BeforeEntity { get; set; }

    /// <summary>修改后的实体（JSON）</summary>
    public string AfterEntity { get; set; }

    /// <summary>耗时（毫秒）</summary>
    public long ElapsedTime { get; set; }

    public long OpUserId { get; set; }

    public string OpUserName { get; set; }

    /// <summary>
    /// Nullable, so an entry can belong to no tenant.
    /// </summary>
    public long? TenantId { get; set; }

    public DateTime Timestamp { get; set; }

    public DateTime CreateTime { get; set; }
}
