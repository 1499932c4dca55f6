/*
 * Request models keyed by a user Id, used for querying a user, changing a password and setting an
 * avatar.
 */
using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core.Service;
namespace Norlavo.SYS.Application;

public class QueryUserInput : BaseId
{ }

/// <summary>
/// Only NewPassword has a length rule, 5 to 32 characters; the old password is only required.
/// </summary>
public class ChangePasswordUserInput : BaseId
{
    /// <summary>
    /// 密码
    /// </summary>
    [Required(ErrorMessage = "旧密码不能为空")]
    public string Password { get; set; }

    /// <summary>
    /// 密码
    /// </summary>
    [Required(ErrorMessage = "新密码不能为空")]
    [StringLength(32, MinimumLength = 5, ErrorMessage = "密码需要大于5个小于32个字符")]
    public string NewPassword { get; set; }
}

/// <summary>
/// Avatar holds a numeric file identifier, not a path.
/// </summary>
public class UploadAvatarInput : BaseId
{
    /// <summary>
    /// 头像文件标识
    /// </summary>
    [Required(ErrorMessage = "头像文件路径标识不能为空")]
    public long Avatar { get; set; }
}
