namespace Norlavo.SYS.Application;

/// <summary>
/// 操作日志分页查询参数
/// </summary>
public class OpLogPageInput : PageInputBase
{
}
