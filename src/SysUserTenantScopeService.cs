/*
 * Stores which tenants each user may enter as SysUserTenantScope rows. These are read as tenant
 * Ids, deleted by user or by tenant, and replaced per user by GrantData.
 */
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application;

/// <summary>
/// 用户租户范围服务：用户可进入的租户
/// </summary>
public class SysUserTenantScopeService : ISysUserTenantScopeService, ITransient
{
    private readonly IRepository<SysUserTenantScope> _sysUserTenantScopeRep;

    public SysUserTenantScopeService(IRepository<SysUserTenantScope> sysUserTenantScopeRep)
    {
        _sysUserTenantScopeRep = sysUserTenantScopeRep;
    }

    /// <summary>删除可进入这些租户的记录</summary>
    public async Task DeleteUserTenantScopeListByOrgIdList(List<long> orgIdList)
        => await _sysUserTenantScopeRep.DeleteAsync(await _sysUserTenantScopeRep.Where(u => orgIdList.Contains(u.SysTenantId)).ToListAsync());

    public async Task DeleteUserTenantScopeListByUserId(long userId)
        => await _sysUserTenantScopeRep.DeleteAsync(await _sysUserTenantScopeRep.Where(u => u.SysUserId == userId).ToListAsync());

    public Task<List<long>> GetUserTenantScopeIdList(long userId)
        => _sysUserTenantScopeRep.DetachedEntities.Where(u => u.SysUserId == userId).Select(u => u.SysTenantId).ToListAsync();

    /// <summary>各用户（Ids）的租户范围换成 GrantTenantIdList</summary>
    public async Task GrantData(UpdateUserTenantDataInput input)
    {
        // Each user in Ids loses all tenant rows and gets the same distinct list, so [1, 1, 3]
        // gives rows for 1 and 3 per user. GrantTenantIdList must not be null, since Distinct
        // throws on null.
        foreach (var userId in input.Ids)
        {
            await DeleteUserTenantScopeListByUserId(userId);
            await _sysUserTenantScopeRep.InsertAsync(input.GrantTenantIdList.Distinct()
                .Select(t => new SysUserTenantScope { SysUserId = userId, SysTenantId = t }));
        }
    }
}
