/*
 * Single query condition; Value is an object, so any type can be passed, and how it is used
 * depends on Op.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 查询条件：字段、操作符、值
/// </summary>
public class Condition
{
    public string Field { get; set; }

    public QueryTypeEnum Op { get; set; }

    public object Value { get; set; }
}
