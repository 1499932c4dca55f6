/*
 * Creates a notice and its recipient links in two inserts: Mapster maps the input to a SysNotice,
 * which is inserted, and then one SysNoticeUser per distinct user id is inserted pointing at that
 * notice's Id.
 */
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Notice;

/// <summary>
/// 通知公告服务：新增的公告与接收人随请求结束保存
/// </summary>
public class SysNoticeService : ISysNoticeService, ITransient
{
    private readonly IRepository<SysNotice> _sysNoticeRep;
    private readonly IRepository<SysNoticeUser> _sysNoticeUserRep;

    public SysNoticeService(IRepository<SysNotice> sysNoticeRep, IRepository<SysNoticeUser> sysNoticeUserRep)
    {
        _sysNoticeRep = sysNoticeRep;
        _sysNoticeUserRep = sysNoticeUserRep;
    }

    public async Task AddNotice(AddNoticeInput input)
    {
        var notice = (await _sysNoticeRep.InsertAsync(input.Adapt<SysNotice>())).Entity;
        // A null list adds no recipients, and Distinct drops repeats, so [5, 5, 9] gives two
        // unread rows.
        await _sysNoticeUserRep.InsertAsync((input.NoticeUserIdList ?? new List<long>()).Distinct()
            .Select(u => new SysNoticeUser { NoticeId = notice.Id, UserId = u, ReadStatus = NoticeUserStatus.未读 }));
    }
}
