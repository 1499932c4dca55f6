/*
 * Carries the fields for creating a user; Account and Password are required by data-annotation
 * validation, and SysEmpParam starts as an empty EmpInput, so it is only null if a caller sets it
 * to null.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 新增用户：密码为 32 位时视为 MD5
/// </summary>
public class AddUserInput
{
    [Required(ErrorMessage = "账号不能为空")]
    public string Account { get; set; }

    [Required(ErrorMessage = "密码不能为空")]
    public string Password { get; set; }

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
