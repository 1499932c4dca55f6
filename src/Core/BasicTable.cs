using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 自定义表单（表 basic_table）：TableCode 为建出的表名，TableType 1 单据、2 基础资料
/// </summary>
[Table("basic_table")]
public class BasicTable : EntityTenant
{
    public string TableName { get; set; }

    public string TableCode { get; set; }

    public int TableType { get; set; }
}
