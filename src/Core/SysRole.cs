/*
 * Role entity: a required name of up to 50 characters, an optional code, and a status that new
 * instances start as enabled.
 */
using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Core;

/// <summary>
/// 角色表
/// </summary>
public class SysRole : EntityTenant
{
    [Required, MaxLength(50)]
    public string Name { get; set; }

    [MaxLength(50)]
    public string Code { get; set; }

    public CommonStatus Status { get; set; } = CommonStatus.ENABLE;
}
