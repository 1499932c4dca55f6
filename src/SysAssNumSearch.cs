/*
 * Adds optional filters to PageInputBase paging; unlike SysAssNumInput, it has no name or nflag
 * field.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 编码配置检索参数：code、numod 为包含，其它为相等
/// </summary>
public class SysAssNumSearch : PageInputBase
{
    public string code { get; set; }

    public string numod { get; set; }

    public string nupre { get; set; }

    public string nunex { get; set; }

    public int? nulen { get; set; }

    public string cudat { get; set; }

    public string notes { get; set; }
}
