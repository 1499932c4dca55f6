namespace Norlavo.SYS.Application;

/// <summary>
/// 租户服务
/// </summary>
public interface ISysTenantService
{
    /// <summary>全部租户</summary>
    List<SysTenant> Page();

    /// <summary>全部租户（不需要登录）</summary>
    Task<List<SysTenant>> GetTenantListNoToken();
}
