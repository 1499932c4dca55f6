namespace Norlavo.SYS.Application;

/// <summary>
/// 前端异常日志分页查询参数
/// </summary>
public class ExLogPageInput : PageInputBase
{
}
