using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统在线用户接口
/// </summary>
public interface ISysOnlineUserService 
{
    /// <summary>
    /// Returns one page of online users using the paging fields of PageInputBase. List returns all
    /// online users at once.
    /// </summary>
    Task<PageResult<OnlineUserOutput>> QueryOnlineUserPageList(PageInputBase input);

    /// <summary>
    /// 查询在线用户
    /// </summary>
    /// <returns></returns>
    Task<List<OnlineUserOutput>> List();

    /// <summary>
    /// 下线某个用户
    /// </summary>
    /// <param name="onlineUser"></param>
    /// <returns></returns>
    Task ForceExist(OnlineUser onlineUser);

    /// <summary>
    /// 强制已经登录的用户下线
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    Task SingleLoginForceExist(OnlineUser user);
}
