namespace Norlavo.SYS.Core;

/// <summary>
/// 通知公告接收人的阅读状态
/// </summary>
public enum NoticeUserStatus
{
    /// <summary>未读</summary>
    未读 = 0,
}
