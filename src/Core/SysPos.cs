using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Core;

/// <summary>
/// 职位表：Code 与角色的 Code 相同时，新增或导入的用户得到该角色
/// </summary>
public class SysPos : EntityTenant
{
    [Required, MaxLength(50)]
    public string Name { get; set; }

    [MaxLength(50)]
    public string Code { get; set; }
}
