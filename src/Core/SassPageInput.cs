namespace Norlavo.SYS.Core;

/// <summary>
/// 动态表单的分页查询：tid 为表单（菜单Id 或生成器Id），同一 OrGroup 的条件以 or 相连
/// </summary>
public class SassPageInput
{
    public long? tid { get; set; }

    public int PageNo { get; set; } = 1;

    public int PageSize { get; set; } = 20;

    public string SortField { get; set; }

    /// <summary>ascend 升序，其它降序</summary>
    public string SortOrder { get; set; }

    /// <summary>含已删除的记录</summary>
    public bool isAll { get; set; }

    public List<Condition_Plus> SearchParameters { get; set; } = new List<Condition_Plus>();
}
