/*
 * Adds filtering and paging to EF Core queries. Search appends one System.Linq.Dynamic.Core Where
 * per condition with its value bound as @0; the paging methods count the query, fetch one page and
 * build the result through Page, so the sync and async forms give identical numbers.
 */
using System.Linq.Dynamic.Core;
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Core;

/// <summary>
/// 分页扩展
/// </summary>
public static class PagedQueryableExtensions
{
    /// <summary>
    /// 取第 pageNo 页（从 1 开始）的 pageSize 行，并给出总行数与总页数
    /// </summary>
    public static async Task<PageResult<T>> ToADPagedListAsync<T>(this IQueryable<T> source, int pageNo, int pageSize)
    {
        // Page numbers below 1 become 1; there is no upper clamp, so a page past the end has empty
        // Rows but the real total.
        pageNo = Math.Max(pageNo, 1);
        var totalRows = await source.CountAsync();
        // Count and page are two queries. Example: 45 rows, pageSize 20, pageNo 3 skips 40 and
        // takes 5; pageSize 0 or less fetches nothing.
        return Page(pageNo, pageSize, totalRows, pageSize > 0 ? await source.Skip((pageNo - 1) * pageSize).Take(pageSize).ToListAsync() : new List<T>());
    }

    /// <summary>
    /// 同步分页
    /// </summary>
    public static PageResult<T> ToADPagedList<T>(this IQueryable<T> source, int pageNo, int pageSize)
    {
        pageNo = Math.Max(pageNo, 1);
        var totalRows = source.Count();
        return Page(pageNo, pageSize, totalRows, pageSize > 0 ? source.Skip((pageNo - 1) * pageSize).Take(pageSize).ToList() : new List<T>());
    }

    /// <summary>
    /// TotalPage rounds up, 45 rows at 20 per page giving 3; a pageSize of 0 or less gives 0
    /// instead of dividing by zero.
    /// </summary>
    private static PageResult<T> Page<T>(int pageNo, int pageSize, int totalRows, List<T> rows) => new()
    {
        PageNo = pageNo,
        PageSize = pageSize,
        TotalRows = totalRows,
        TotalPage = pageSize > 0 ? (int)Math.Ceiling(totalRows / (double)pageSize) : 0,
        Rows = rows,
    };

    /// <summary>
    /// 按分页输入的条件查询（SearchParameters，字段为实体属性名；不认识的字段跳过）
    /// </summary>
    public static IQueryable<T> Search<T>(this IQueryable<T> source, PageInputBase input)
    {
        foreach (var condition in input.SearchParameters ?? new List<Condition>())
        {
            var property = typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, condition.Field, StringComparison.OrdinalIgnoreCase));
            // Fields matching no property of T (ignoring case) and null values add no filter.
            if (property == null || condition.Value == null) continue;
            var text = condition.Value.ToString();
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            // Converts to the property's type, nullable unwrapped: "3" for int? becomes 3, enum
            // text parses by name or number; text that will not convert throws.
            object value = type == typeof(string) ? text : type.IsEnum ? System.Enum.Parse(type, text) : Convert.ChangeType(text, type);
            // LEFT_LIKE matches the end and RIGHT_LIKE the start; EQ and any unlisted value
            // compile to equality.
            var predicate = condition.Op switch
            {
                QueryTypeEnum.NOT_EQUAL => $"{property.Name} != @0",
                QueryTypeEnum.GT => $"{property.Name} > @0",
                QueryTypeEnum.GE => $"{property.Name} >= @0",
                QueryTypeEnum.LT => $"{property.Name} < @0",
                QueryTypeEnum.LE => $"{property.Name} <= @0",
                QueryTypeEnum.LIKE => $"{property.Name}.Contains(@0)",
                QueryTypeEnum.NOT_LIKE => $"!{property.Name}.Contains(@0)",
                QueryTypeEnum.LEFT_LIKE => $"{property.Name}.EndsWith(@0)",
                QueryTypeEnum.RIGHT_LIKE => $"{property.Name}.StartsWith(@0)",
                _ => $"{property.Name} == @0",
            };
            // Each Where chains onto the last, so all conditions combine with AND.
            source = source.Where(predicate, value);
        }
        return source;
    }
}
