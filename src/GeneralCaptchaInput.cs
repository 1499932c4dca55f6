namespace Norlavo.SYS.Application;

/// <summary>
/// 普通验证码的校验输入
/// </summary>
public class GeneralCaptchaInput
{
}
