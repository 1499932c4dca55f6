using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application;

/// <summary>
/// 更新个人资料
/// </summary>
public class UpdateUserBaseInfoInput : BaseId
{
    /// <summary>
    /// 姓名
    /// </summary>
    [Required(ErrorMessage = "昵称不能为空")]
    public string NickName { get; set; }

    /// <summary>
    /// 手机号
    /// </summary>
    public string Phone { get; set; }

    /// <summary>
    /// 邮箱
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// 性别
    /// </summary>
    [Required(ErrorMessage = "性别不能为空")]
    public int Sex { get; set; }

    /// <summary>
    /// 生日
    /// </summary>
    public DateTime? Birthday { get; set; }

    /// <summary>
    /// 座机
    /// </summary>
    public string Tel { get; set; }
}
