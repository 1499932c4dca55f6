/*
 * Lets grant inputs for menus, roles and organizations be handled alike as id lists.
 */
namespace Norlavo.SYS.Core.Service;

/// <summary>
/// 授权输入：菜单、角色、机构的Id 列表
/// </summary>
public interface IXnInputBase
{
    List<long> GrantMenuIdList { get; set; }

    List<long> GrantRoleIdList { get; set; }

    List<long> GrantOrgIdList { get; set; }
}
