/*
 * Join row that links one role to one menu it may open.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 角色的菜单（表 sys_role_menu）
/// </summary>
[Table("sys_role_menu")]
public class SysRoleMenu : EntityBase
{
    public long SysRoleId { get; set; }

    public long SysMenuId { get; set; }
}
