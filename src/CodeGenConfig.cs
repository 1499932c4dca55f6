/*
 * Editable copy of one code-generator column. Its properties match CodeGenColumn one for one by
 * name, plus the owning CodeGenId and a RowStatus marker for what the edit does to the row.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 代码生成器的列（编辑用）：列同 SysCodeGenConfig，RowStatus 为 8 新增、16 修改、32 删除
/// </summary>
public class CodeGenConfig
{
    public long Id { get; set; }

    public long CodeGenId { get; set; }

    public string ColumnName { get; set; }

    public string ColumnComment { get; set; }

    public string NetType { get; set; }

    public string DtoNetType { get; set; }

    public string EffectType { get; set; }

    public string FkEntityName { get; set; }

    public string FkColumnName { get; set; }

    public string FkColumnNetType { get; set; }

    public string DictTypeCode { get; set; }

    public string WhetherRetract { get; set; }

    public string WhetherRequired { get; set; }

    public string QueryWhether { get; set; }

    public string QueryType { get; set; }

    public int QuerySort { get; set; }

    public string WhetherTable { get; set; }

    public string WhetherOrderBy { get; set; }

    public string ColumnKey { get; set; }

    public string DataType { get; set; }

    public string WhetherCommon { get; set; }

    public int Sort { get; set; }

    public string WhetherAdd { get; set; }

    public string WhetherUpdate { get; set; }

    public int WhetherWidth { get; set; }

    public string WhetherAddTable { get; set; }

    public string WhetherUpdateTable { get; set; }

    public string WhetherViewTable { get; set; }

    public string whetherAddIsOperation { get; set; }

    public string whetherUpdateIsOperation { get; set; }

    public string WhetherExtendField { get; set; }

    public string WhetherDisplayArea { get; set; }

    public string ExtendField { get; set; }

    public string Formula { get; set; }

    /// <summary>
    /// Starts as the integer value of RowStatus.Edit; callers set it to mark a row for adding,
    /// changing or deleting.
    /// </summary>
    public int RowStatus { get; set; } = (int)Norlavo.SYS.Core.RowStatus.Edit;
}
