/*
 * Pixel position used both for stored answer points and for submitted clicks.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 验证码图片上的一个点（像素）
/// </summary>
public class ClickWordPoint
{
    public int X { get; set; }

    public int Y { get; set; }
}
