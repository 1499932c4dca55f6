namespace Norlavo.SYS.Application;

/// <summary>
/// 前端异常日志
/// </summary>
public class ExLogOutput
{
}
