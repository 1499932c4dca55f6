/*
 * Organization entity: a required name of up to 100 characters, an optional code and a parent Id
 * that forms the tree.
 */
using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Core;

/// <summary>
/// 机构表
/// </summary>
public class SysOrg : EntityTenant
{
    [Required, MaxLength(100)]
    public string Name { get; set; }

    [MaxLength(50)]
    public string Code { get; set; }

    /// <summary>上级机构Id</summary>
    public long Pid { get; set; }
}
