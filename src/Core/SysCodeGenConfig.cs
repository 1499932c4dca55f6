using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 代码生成器的列（表 sys_code_gen_config）：WhetherDisplayArea 为 M01（主表）或 S01…（明细），
/// ExtendField 为列的 JSON 设置（unique、orgalone、orderby、sum、LSH、NEWLSH、querydefault…）。
/// 行由 SQL 复制而来，TenantId 可为空，故不按租户过滤
/// </summary>
[Table("sys_code_gen_config")]
public class SysCodeGenConfig : CodeGenColumn
{
    public long CodeGenId { get; set; }

    public string Formula { get; set; }

    public long? TenantId { get; set; }
}
