namespace Norlavo.SYS.Core;

/// <summary>
/// 分页、排序与条件查询的输入基类
/// </summary>
public class PageInputBase
{
    /// <summary>当前页码</summary>
    public virtual int PageNo { get; set; } = 1;

    /// <summary>页码容量</summary>
    public virtual int PageSize { get; set; } = 20;

    /// <summary>搜索开始时间</summary>
    public virtual string SearchBeginTime { get; set; }

    /// <summary>搜索结束时间</summary>
    public virtual string SearchEndTime { get; set; }

    /// <summary>排序字段</summary>
    public virtual string SortField { get; set; }

    /// <summary>排序方法：等于 DescStr 时降序，否则升序</summary>
    public virtual string SortOrder { get; set; }

    /// <summary>降序排序的写法</summary>
    public virtual string DescStr { get; set; } = "descend";

    /// <summary>条件查询</summary>
    public virtual List<Condition> SearchParameters { get; set; } = new List<Condition>();
}
