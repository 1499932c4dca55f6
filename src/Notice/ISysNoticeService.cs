namespace Norlavo.SYS.Application.Notice;

/// <summary>
/// 通知公告服务
/// </summary>
public interface ISysNoticeService
{
    /// <summary>
    /// 新增通知公告及其接收人（每个接收人一行，未读）
    /// </summary>
    Task AddNotice(AddNoticeInput input);
}
