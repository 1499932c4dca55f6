/*
 * Carries a new notice's text, type, status and recipient user ids; SysNoticeService maps it onto
 * SysNotice with Mapster.
 */
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Notice;

/// <summary>
/// 新增通知公告参数
/// </summary>
public class AddNoticeInput
{
    public string Title { get; set; }

    public string Content { get; set; }

    /// <summary>类型</summary>
    public int Type { get; set; }

    public NoticeStatus Status { get; set; }

    /// <summary>接收人（用户Id）</summary>
    public List<long> NoticeUserIdList { get; set; }
}
