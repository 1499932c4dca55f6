/*
 * One row for each role and organization that role may see.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 角色的数据范围：角色可见的机构
/// </summary>
public class SysRoleDataScope : EntityTenant
{
    public long SysRoleId { get; set; }

    public long SysOrgId { get; set; }
}
