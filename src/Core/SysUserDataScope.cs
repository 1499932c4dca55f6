/*
 * One row for each user and organization that user may see.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 用户的数据范围：用户可见的机构
/// </summary>
public class SysUserDataScope : EntityTenant
{
    public long SysUserId { get; set; }

    public long SysOrgId { get; set; }
}
