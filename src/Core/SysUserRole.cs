/*
 * Join row between a user and a role, carrying the role itself for loading.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 用户的角色（按租户）
/// </summary>
public class SysUserRole : EntityTenant
{
    public long SysUserId { get; set; }

    public long SysRoleId { get; set; }

    public SysRole SysRole { get; set; }
}
