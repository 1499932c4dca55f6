namespace Norlavo.SYS.Application;

/// <summary>
/// 操作日志
/// </summary>
public class OpLogOutput
{
}
