using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 代码生成器的列（表 sys_code_gen_config）：WhetherDisplayArea 为 M01（主表）或 S01…（明细），
/// ExtendField 为列的 JSON 设置（unique、orgalone、orderby、sum、LSH、NEWLSH、querydefault…）。
/// 行由 SQL 复制而来，TenantId 可为空，故不按租户过滤
/// </summary>
[Table("sys_code_gen_config")]
public class SysCodeGenConfig : EntityBase
{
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

    public long? TenantId { get; set; }
}
