/*
 * Typed page envelope filled by PagedQueryableExtensions, where TotalPage is rounded up and Rows
 * holds only one page.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 分页结果
/// </summary>
public class PageResult<T>
{
    public int PageNo { get; set; }

    public int PageSize { get; set; }

    public int TotalPage { get; set; }

    public int TotalRows { get; set; }

    public ICollection<T> Rows { get; set; }
}
