/*
 * Each row belongs to one WYSImportRule through WysImportRuleId, so a rule owns many mappings,
 * each tying a source column to a target table column with a field type, a fallback value and
 * string-typed settings.
 */
namespace Norlavo.SYS.Core.Entity;

/// <summary>
/// 导入规则明细：Excel 列（FieldDesc 为表头）对应的表（SysTableName）与字段（SysTableField）
/// </summary>
public class WYSImportRuleDefine : EntityTenant
{
    /// <summary>导入规则Id</summary>
    public long WysImportRuleId { get; set; }

    /// <summary>Excel 表头</summary>
    public string FieldDesc { get; set; }

    public int StartPos { get; set; }

    public int EndPos { get; set; }

    public string SysTableName { get; set; }

    public string SysTableField { get; set; }

    public int FieldType { get; set; }

    /// <summary>单元格为空时的值</summary>
    public string DefaultValue { get; set; }

    public string IsKeyField { get; set; }

    public int Sort { get; set; }

    public string Remark { get; set; }

    public string ExtendField { get; set; }
}
