namespace Norlavo.SYS.Core;

/// <summary>
/// 带扩展字段与“或”分组的查询条件：同一 OrGroup 的条件以 or 相连
/// </summary>
public class Condition_Plus
{
    public string Field { get; set; }

    public QueryTypeEnum Op { get; set; }

    public string Value { get; set; }

    public string Extend { get; set; }

    public string OrGroup { get; set; }
}
