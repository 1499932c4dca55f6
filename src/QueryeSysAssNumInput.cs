namespace Norlavo.SYS.Application;

/// <summary>
/// 编码配置详情输入参数
/// </summary>
public class QueryeSysAssNumInput : BaseId
{
}
