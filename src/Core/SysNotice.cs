/*
 * Notice entity with a title, content, an integer type and a status; recipients are kept in
 * separate rows.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 通知公告
/// </summary>
public class SysNotice : EntityTenant
{
    public string Title { get; set; }

    public string Content { get; set; }

    /// <summary>类型</summary>
    public int Type { get; set; }

    public NoticeStatus Status { get; set; }
}
