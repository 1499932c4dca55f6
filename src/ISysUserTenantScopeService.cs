using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统用户租户范围服务
/// </summary>
public interface ISysUserTenantScopeService
{
    /// <summary>
    /// 根据机构列表删除关联用户租户范围
    /// </summary>
    /// <param name="orgIdList"></param>
    /// <returns></returns>
    Task DeleteUserTenantScopeListByOrgIdList(List<long> orgIdList);

    /// <summary>
    /// 根据用户id删除关联用户租户范围
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task DeleteUserTenantScopeListByUserId(long userId);

    /// <summary>
    /// 获取用户关联租户范围列表
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    Task<List<long>> GetUserTenantScopeIdList(long userId);

    /// <summary>
    /// 授权用户租户范围
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task GrantData(UpdateUserTenantDataInput input);
}
