/*
 * Software release entity. History rows point back to its Id through SysProjectSoftId, one row for
 * each published version.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 软件发布（表 sys_project_soft）：由“软件版本”动态表单写入，AppKey 标识软件，Version 为当前版本
/// </summary>
[Table("sys_project_soft")]
public class SysProjectSoft : EntityTenant
{
    public string AppKey { get; set; }

    public string AppName { get; set; }

    public int Type { get; set; }

    public string Version { get; set; }

    public string Remark { get; set; }

    public string ExtendField { get; set; }
}
