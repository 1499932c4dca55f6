namespace Norlavo.SYS.Core;

/// <summary>
/// 通知公告状态
/// </summary>
public enum NoticeStatus
{
    /// <summary>已发布</summary>
    已发布 = 1,
}
