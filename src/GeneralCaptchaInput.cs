namespace Norlavo.SYS.Application;

/// <summary>
/// 普通验证码的校验输入
/// </summary>
public class GeneralCaptchaInput
{
    public string Token { get; set; }

    public string CaptchaCode { get; set; }
}
