namespace Norlavo.SYS.Application;

/// <summary>
/// 设置默认应用参数
/// </summary>
public class SetDefaultAppInput : BaseId
{
}
