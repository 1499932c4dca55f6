namespace Norlavo.SYS.Application;

/// <summary>
/// 删除编码配置输入参数
/// </summary>
public class DeleteSysAssNumInput : BaseId
{
}
