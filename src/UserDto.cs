/*
 * One user from an import: account, password, profile and contact details, without Id, status or
 * tenant.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 导入的用户（表 SysUser 的列）
/// </summary>
public class UserDto
{
    public string Account { get; set; }

    public string Password { get; set; }

    public string Name { get; set; }

    public string NickName { get; set; }

    public int Sex { get; set; }

    public string Email { get; set; }

    public string Phone { get; set; }

    public string Tel { get; set; }

    /// <summary>集团用户：1 时可进入所有租户</summary>
    public int GroupUser { get; set; }
}
