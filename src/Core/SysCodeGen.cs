/*
 * Stored definition of a generated dynamic form; its columns are SysCodeGenConfig rows linked by
 * CodeGenId, and the Is… switches each govern one form feature.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 代码生成器（动态表单的定义，表 sys_code_gen）：主表 TableName、明细表 DetailTableName 及其外键 DetailKey，
/// SubItem 为各明细页签的 JSON，DatabaseName 为所在库的定位器名
/// </summary>
[Table("sys_code_gen")]
public class SysCodeGen : EntityTenant
{
    public string AuthorName { get; set; }

    public string TablePrefix { get; set; }

    public string GenerateType { get; set; }

    public string DatabaseName { get; set; }

    public string TableName { get; set; }

    public string DetailTableName { get; set; }

    /// <summary>
    /// Names the column in DetailTableName that refers back to the main table row.
    /// </summary>
    public string DetailKey { get; set; }

    public string NameSpace { get; set; }

    public string BusName { get; set; }

    public string MenuApplication { get; set; }

    public long MenuPid { get; set; }

    /// <summary>
    /// Nullable unlike MenuPid: the form always has a parent menu id but may have no menu of its
    /// own.
    /// </summary>
    public long? MenuId { get; set; }

    public long? LowCodeId { get; set; }

    /// <summary>
    /// Holds the detail tabs as JSON text, parsed by callers rather than mapped to columns.
    /// </summary>
    public string SubItem { get; set; }

    public string woPlugin { get; set; }

    public string ExtendField { get; set; }

    public bool IsOpenImport { get; set; }

    public bool IsOpenExcel { get; set; }

    public bool IsOpenPrint { get; set; }

    public bool IsOpenAdd { get; set; }

    public bool IsOpenEdit { get; set; }

    public bool IsOpenDelete { get; set; }

    public bool IsOpenAudit { get; set; }
}
