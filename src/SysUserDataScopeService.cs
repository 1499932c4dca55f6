/*
 * Stores which organizations each user may see as SysUserDataScope rows. Reads return the org Ids,
 * deletes remove rows by user or by org, and GrantData replaces a user's set by deleting and then
 * inserting.
 */
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application;

/// <summary>
/// 用户数据范围服务：用户可见的机构
/// </summary>
public class SysUserDataScopeService : ISysUserDataScopeService, ITransient
{
    private readonly IRepository<SysUserDataScope> _sysUserDataScopeRep;

    public SysUserDataScopeService(IRepository<SysUserDataScope> sysUserDataScopeRep)
    {
        _sysUserDataScopeRep = sysUserDataScopeRep;
    }

    public async Task DeleteUserDataScopeListByOrgIdList(List<long> orgIdList)
        => await _sysUserDataScopeRep.DeleteAsync(await _sysUserDataScopeRep.Where(u => orgIdList.Contains(u.SysOrgId)).ToListAsync());

    public async Task DeleteUserDataScopeListByUserId(long userId)
        => await _sysUserDataScopeRep.DeleteAsync(await _sysUserDataScopeRep.Where(u => u.SysUserId == userId).ToListAsync());

    public Task<List<long>> GetUserDataScopeIdList(long userId)
        => _sysUserDataScopeRep.DetachedEntities.Where(u => u.SysUserId == userId).Select(u => u.SysOrgId).ToListAsync();

    /// <summary>用户的数据范围换成 GrantOrgIdList</summary>
    public async Task GrantData(UpdateUserRoleDataInput input)
    {
        // Deletes first so that the new list replaces the old one; a null list only clears, and
        // [4, 4, 7] inserts two rows.
        await DeleteUserDataScopeListByUserId(input.Id);
        await _sysUserDataScopeRep.InsertAsync((input.GrantOrgIdList ?? new List<long>()).Distinct()
            .Select(o => new SysUserDataScope { SysUserId = input.Id, SysOrgId = o }));
    }
}
