namespace Norlavo.SYS.Core;

/// <summary>
/// 由分页输入生成 System.Linq.Dynamic.Core 的排序串
/// </summary>
public static class PageInputOrder
{
    /// <summary>
    /// SortField 有值时按它排序（SortOrder 等于 DescStr 时降序），否则按 defaultField（desc 时降序）
    /// </summary>
    public static string OrderBuilder<T>(T input, string defaultField = "Id", bool desc = true) where T : PageInputBase
    {
        if (string.IsNullOrWhiteSpace(input.SortField))
            return defaultField + (desc ? " desc" : " asc");
        return input.SortField + (input.SortOrder == input.DescStr ? " desc" : " asc");
    }
}
