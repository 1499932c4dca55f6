/*
 * One row for each notice and recipient user, holding that user's read status.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 通知公告的接收人
/// </summary>
public class SysNoticeUser : EntityTenant
{
    public long NoticeId { get; set; }

    public long UserId { get; set; }

    public NoticeUserStatus ReadStatus { get; set; }
}
