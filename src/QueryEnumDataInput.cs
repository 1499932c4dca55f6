namespace Norlavo.SYS.Application;

/// <summary>
/// 按字段查询枚举数据的参数
/// </summary>
public class QueryEnumDataInput
{
}
