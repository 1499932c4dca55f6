using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.Dto;

/// <summary>
/// 授权码发行输入参数
/// </summary>
public class IssueAuthCodeInput
{
    /// <summary>
    /// 授权码
    /// </summary>
    [Required(ErrorMessage = "授权码不能为空")]
    public string AuthorizationCode { get; set; } = default!;
}

/// <summary>
/// 授权码验证输入参数
/// </summary>
public class VerifyAuthCodeInput
{
    /// <summary>
    /// 授权码
    /// </summary>
    [Required(ErrorMessage = "授权码不能为空")]
    public string AuthorizationCode { get; set; } = default!;
}

/// <summary>
/// 授权码查询输入参数
/// </summary>
public class GetAuthCodeInput
{
    /// <summary>
    /// 授权码
    /// </summary>
    [Required(ErrorMessage = "授权码不能为空")]
    public string AuthorizationCode { get; set; } = default!;
}
