namespace Norlavo.SYS.Application;

/// <summary>
/// 点选文字验证码：出题时给出 Token、图片和要依次点击的文字；校验时给出 Result 与提示
/// </summary>
public class ClickWordCaptchaResult
{
    /// <summary>校验是否通过</summary>
    public bool Result { get; set; }

    /// <summary>提示信息</summary>
    public string Message { get; set; }

    /// <summary>验证码标识，校验时带回</summary>
    public string Token { get; set; }

    /// <summary>图片（SVG 的 data URL）</summary>
    public string ImageBase64 { get; set; }

    /// <summary>要依次点击的文字</summary>
    public List<string> WordList { get; set; } = new List<string>();
}
