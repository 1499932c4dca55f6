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
        pageNo = Math.Max(pageNo, 1);
        var totalRows = await source.CountAsync();
        var rows = pageSize > 0 ? await source.Skip((pageNo - 1) * pageSize).Take(pageSize).ToListAsync() : new List<T>();
        return new PageResult<T>
        {
            PageNo = pageNo,
            PageSize = pageSize,
            TotalRows = totalRows,
            TotalPage = pageSize > 0 ? (int)Math.Ceiling(totalRows / (double)pageSize) : 0,
            Rows = rows,
        };
    }
}
