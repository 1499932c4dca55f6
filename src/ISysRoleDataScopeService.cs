using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统角色数据范围服务
/// </summary>
public interface ISysRoleDataScopeService
{
    /// <summary>
    /// 根据机构列表删除关联角色数据范围
    /// </summary>
    /// <param name="orgIdList"></param>
    /// <returns></returns>
    Task DeleteRoleDataScopeListByOrgIdList(List<long> orgIdList);

    /// <summary>
    /// 根据角色id删除关联角色数据范围
    /// </summary>
    /// <param name="roleId"></param>
    /// <returns></returns>
    Task DeleteRoleDataScopeListByRoleId(long roleId);

    /// <summary>
    /// 获取角色关联数据范围列表
    /// </summary>
    /// <param name="roleIdList"></param>
    /// <returns></returns>
    Task<List<long>> GetRoleDataScopeIdList(List<long> roleIdList);

    /// <summary>
    /// 授权角色数据
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task GrantDataScope(GrantRoleDataInput input);
}
