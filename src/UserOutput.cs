/*
 * User details sent to clients: profile and contact fields, admin type, status, group flag,
 * tenant, last-login and creation times, and the employee record. Unlike LoginOutput, it has
 * Status, GroupUser, CreatedTime and SysEmpInfo but no LastLoginIp.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 用户信息
/// </summary>
public class UserOutput
{
    public long Id { get; set; }

    public string Account { get; set; }

    public string NickName { get; set; }

    public string Name { get; set; }

    public string Avatar { get; set; }

    public DateTime? Birthday { get; set; }

    public int Sex { get; set; }

    public string Email { get; set; }

    public string Phone { get; set; }

    public string Tel { get; set; }

    public AdminType AdminType { get; set; }

    public CommonStatus Status { get; set; }

    public int GroupUser { get; set; }

    public long? TenantId { get; set; }

    public DateTime? LastLoginTime { get; set; }

    public DateTime? CreatedTime { get; set; }

    /// <summary>员工信息</summary>
    public EmpOutput SysEmpInfo { get; set; }
}
