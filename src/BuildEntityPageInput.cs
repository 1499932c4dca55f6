using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// Paging filter for building entities from database tables. EntityPath holds where the generated
/// entity is stored.
/// </summary>
public class BuildEntityPageInput : PageInputBase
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
    /// 数据表描述
    /// </summary>
    public string TableDesc { get; set; }
    
    /// <summary>
    /// 实体储存路径
    /// </summary>
    public string EntityPath { get; set; }

}
