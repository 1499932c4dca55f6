namespace Norlavo.SYS.Application;

/// <summary>
/// 枚举数据查询参数
/// </summary>
public class EnumDataInput
{
}
