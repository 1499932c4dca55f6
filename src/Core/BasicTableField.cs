using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 自定义表单的字段（表 basic_table_field），列与 sys_code_gen_config 相同，建表单时复制过去
/// </summary>
[Table("basic_table_field")]
public class BasicTableField : CodeGenColumn
{
    public long TableId { get; set; }
}
