using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统用户数据范围服务
/// </summary>
public interface ISysUserDataScopeService
{
    /// <summary>
    /// 根据机构列表删除关联用户数据范围
    /// </summary>
    /// <param name="orgIdList"></param>
    /// <returns></returns>
    Task DeleteUserDataScopeListByOrgIdList(List<long> orgIdList);

    /// <summary>
    /// 根据用户id删除关联用户数据范围
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task DeleteUserDataScopeListByUserId(long userId);

    /// <summary>
    /// 获取用户关联数据范围列表
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<List<long>> GetUserDataScopeIdList(long userId);

    /// <summary>
    /// 授权用户数据范围
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task GrantData(UpdateUserRoleDataInput input);
}
