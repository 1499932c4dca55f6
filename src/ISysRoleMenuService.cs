using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统角色菜单服务接口
/// </summary>
public interface ISysRoleMenuService
{
    /// <summary>
    /// 根据菜单id删除关联角色菜单
    /// </summary>
    /// <param name="menuIdList"></param>
    /// <returns></returns>
    Task DeleteRoleMenuListByMenuIdList(List<long> menuIdList);

    /// <summary>
    /// 删除角色关联菜单
    /// </summary>
    /// <param name="roleId"></param>
    /// <returns></returns>
    Task DeleteRoleMenuListByRoleId(long roleId);

    /// <summary>
    /// 获取角色关联菜单列表
    /// </summary>
    /// <param name="roleIdList"></param>
    /// <returns></returns>
    Task<List<long>> GetRoleMenuIdList(List<long> roleIdList);

    /// <summary>
    /// 授权角色菜单
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task GrantMenu(GrantRoleMenuInput input);
}
