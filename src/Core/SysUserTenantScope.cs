/*
 * One row for each user and tenant that user may enter.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 用户可进入的租户
/// </summary>
public class SysUserTenantScope : EntityBase
{
    public long SysUserId { get; set; }

    public long SysTenantId { get; set; }
}
