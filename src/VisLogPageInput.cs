namespace Norlavo.SYS.Application;

/// <summary>
/// 访问日志分页查询参数
/// </summary>
public class VisLogPageInput : PageInputBase
{
}
