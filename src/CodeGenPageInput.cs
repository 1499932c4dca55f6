using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// Paging filter for the code-generator list. Page size and index come from PageInputBase, and
/// MenuId is nullable so it can be left unset.
/// </summary>
public class CodeGenPageInput : PageInputBase
{
    /// <summary>
    /// 数据库名称
    /// </summary>
    public string DatabaseName { get; set; }

    /// <summary>
    /// 数据表名称
    /// </summary>
    public string TableName { get; set; }

    /// <summary>
    /// 菜单名称
    /// </summary>
    public string menuName { get; set; }
    
    /// <summary>
    /// 菜单Id
    /// </summary>
    public long? MenuId { get; set; }
    
    /// <summary>
    /// 业务名称
    /// </summary>
    public string BusName { get; set; }
}
