namespace Norlavo.SYS.Application;

/// <summary>
/// 访问日志
/// </summary>
public class VisLogOutput
{
}
