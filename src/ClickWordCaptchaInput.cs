/*
 * Request to verify a click-word captcha; PointList defaults to an empty list, and its points must
 * follow the order of the issued WordList.
 */
using System.ComponentModel.DataAnnotations;
namespace Norlavo.SYS.Application;

/// <summary>
/// 点选文字验证码的校验输入：Token 与按顺序点击的坐标
/// </summary>
public class ClickWordCaptchaInput
{
    [Required(ErrorMessage = "验证码标识不能为空")]
    public string Token { get; set; }

    /// <summary>点击的坐标（图片像素）</summary>
    public List<ClickWordPoint> PointList { get; set; } = new List<ClickWordPoint>();
}
