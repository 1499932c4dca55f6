/*
 * Reads tenants through the MultiTenantDbContextLocator repository without tracking; Page returns
 * every tenant unpaged and synchronously, and GetTenantListNoToken runs the same query
 * asynchronously.
 */
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application;

/// <summary>
/// 租户服务
/// </summary>
public class SysTenantService : ISysTenantService, ITransient
{
    private readonly IRepository<SysTenant, MultiTenantDbContextLocator> _sysTenantRep;

    public SysTenantService(IRepository<SysTenant, MultiTenantDbContextLocator> sysTenantRep)
    {
        _sysTenantRep = sysTenantRep;
    }

    public List<SysTenant> Page() => _sysTenantRep.DetachedEntities.ToList();

    public Task<List<SysTenant>> GetTenantListNoToken() => _sysTenantRep.DetachedEntities.ToListAsync();
}
