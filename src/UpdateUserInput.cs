/*
 * Carries a user's editable profile and contact fields, the GroupUser flag and employee details,
 * keyed by the Id from BaseId.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 编辑用户：密码、状态、账号类型不改
/// </summary>
public class UpdateUserInput : BaseId
{
    [Required(ErrorMessage = "账号不能为空")]
    public string Account { get; set; }

    public string Name { get; set; }

    public string NickName { get; set; }

    public DateTime? Birthday { get; set; }

    public int Sex { get; set; }

    public string Email { get; set; }

    public string Phone { get; set; }

    public string Tel { get; set; }

    public int GroupUser { get; set; }

    /// <summary>员工信息</summary>
    public EmpInput SysEmpParam { get; set; } = new EmpInput();
}
