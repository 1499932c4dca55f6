/*
 * Record of one run of a sysExeSqlPool template, linked by SqlActionId, with the SQL text, a
 * description, a status and elapsed time.
 */
namespace Norlavo.SYS.Core.Entity;

/// <summary>
/// SQL 执行记录
/// </summary>
public class sysexecsql : EntityTenant
{
    /// <summary>SQL 模板（sysExeSqlPool）Id</summary>
    public long SqlActionId { get; set; }

    public string SqlText { get; set; }

    public string SqlExeDesc { get; set; }

    public string Remark { get; set; }

    public int Status { get; set; }

    /// <summary>耗时（毫秒）</summary>
    public long ExeTime { get; set; }
}
