using Norlavo.SYS.Core.Entity;

namespace Norlavo.SYS.Core.Util;

/// <summary>
/// Excel 读取设置：导入规则明细，以及 (表名, (字段, 表头)) 的映射
/// </summary>
public class ExcelSettingModel
{
    public ExcelSettingModel(List<WYSImportRuleDefine> rules)
    {
        Rules = rules;
    }

    /// <summary>导入规则明细（取单元格为空时的默认值）</summary>
    public List<WYSImportRuleDefine> Rules { get; }

    public List<(string tableName, (string tableField, string fieldDesc) data)> TableMapList { get; set; } = new();
}
