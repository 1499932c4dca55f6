/*
 * Declares listing, adding, reading and updating of notice-user links, each keyed by notice id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Notice;

/// <summary>
/// 公告通知服务
/// </summary>
public interface ISysNoticeUserService
{
    Task<List<SysNoticeUser>> GetNoticeUserListByNoticeId(long noticeId);

    Task Add(long noticeId,List<long> noticeUserIdList,NoticeUserStatus noticeUserStatus);
    /// <summary>
    /// Read takes a single user id, while Add and Update take lists of ids.
    /// </summary>
    Task Read(long noticeId, long userId, NoticeUserStatus status);

    Task Update(long noticeId, List<long> noticeUserIdList, NoticeUserStatus noticeUserStatus);


}
