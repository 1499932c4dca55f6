/*
 * Untyped page envelope: Rows may hold any row shape and Total carries optional totals, beside the
 * same paging numbers as PageResult<T>.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 分页结果（行的类型不定）
/// </summary>
public class PageResult
{
    public int PageNo { get; set; }

    public int PageSize { get; set; }

    public int TotalPage { get; set; }

    public int TotalRows { get; set; }

    public object Rows { get; set; }

    /// <summary>合计</summary>
    public object Total { get; set; }
}
