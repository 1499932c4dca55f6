namespace Norlavo.SYS.Application;

/// <summary>
/// 增加编码配置输入参数
/// </summary>
public class AddSysAssNumInput : SysAssNumInput
{
}
