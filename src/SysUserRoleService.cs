/*
 * Keeps user-role links. GrantRole and GetUserRoleIdList work under the context's query filters,
 * while GrantTentantRole and DeleteUserRoleListByUserId pass ignoreQueryFilters to reach a user's
 * rows in every tenant. GetUserRoleDataScopeIdList joins the role Ids with the role data scopes.
 */
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application;

/// <summary>
/// 用户角色服务：用户在当前租户的角色，以及按 "租户Id-角色Id" 授权的各租户角色
/// </summary>
public class SysUserRoleService : ISysUserRoleService, ITransient
{
    private readonly IRepository<SysUserRole> _sysUserRoleRep;
    private readonly IRepository<SysRoleDataScope> _sysRoleDataScopeRep;

    public SysUserRoleService(IRepository<SysUserRole> sysUserRoleRep, IRepository<SysRoleDataScope> sysRoleDataScopeRep)
    {
        _sysUserRoleRep = sysUserRoleRep;
        _sysRoleDataScopeRep = sysRoleDataScopeRep;
    }

    /// <summary>
    /// 用户在当前租户的角色换成 GrantRoleIdList
    /// </summary>
    public async Task GrantRole(UpdateUserRoleDataInput input)
    {
        // Without ignoreQueryFilters, only rows that the filters let through are deleted, so roles
        // stored for other tenants stay; a null list leaves the user with no roles here.
        await _sysUserRoleRep.DeleteAsync(await _sysUserRoleRep.Where(u => u.SysUserId == input.Id).ToListAsync());
        await _sysUserRoleRep.InsertAsync((input.GrantRoleIdList ?? new List<long>()).Distinct()
            .Select(r => new SysUserRole { SysUserId = input.Id, SysRoleId = r }));
    }

    public Task<List<long>> GetUserRoleIdList(long userId)
        => _sysUserRoleRep.DetachedEntities.Where(u => u.SysUserId == userId).Select(u => u.SysRoleId).ToListAsync();

    /// <summary>
    /// 各用户在所有租户的角色换成 GrantRoleIdtTentList 中的 "租户Id-角色Id"
    /// </summary>
    public async Task GrantTentantRole(UpdateUserRoleByTenantDataInput input)
    {
        // Each entry is split on '-', so "12-5" becomes tenant 12, role 5. Extra segments are
        // ignored, a missing segment or a non-number throws, and ToList parses every entry before
        // any row is deleted.
        var pairs = (input.GrantRoleIdtTentList ?? new List<string>()).Select(p => p.Split('-'))
            .Select(p => (TenantId: long.Parse(p[0]), RoleId: long.Parse(p[1]))).Distinct().ToList();
        foreach (var userId in input.Ids)
        {
            // Each user in Ids gets the same pairs after all of that user's rows are deleted.
            await _sysUserRoleRep.DeleteAsync(await _sysUserRoleRep.Where(u => u.SysUserId == userId, ignoreQueryFilters: true).ToListAsync());
            await _sysUserRoleRep.InsertAsync(pairs.Select(p => new SysUserRole { SysUserId = userId, SysRoleId = p.RoleId, TenantId = p.TenantId }));
        }
    }

    /// <summary>删除用户在所有租户的角色</summary>
    public async Task DeleteUserRoleListByUserId(long userId)
        => await _sysUserRoleRep.DeleteAsync(await _sysUserRoleRep.Where(u => u.SysUserId == userId, ignoreQueryFilters: true).ToListAsync());

    /// <summary>
    /// 用户各角色的数据范围（机构Id）的并集：角色的数据范围是给它设定的机构，与用户所属机构 orgId 无关
    /// </summary>
    public async Task<List<long>> GetUserRoleDataScopeIdList(long userId, long orgId)
    {
        var roleIds = await GetUserRoleIdList(userId);
        // Roles 1 and 2 with orgs {10, 11} and {11, 12} give [10, 11, 12] in no set order; a user
        // with no roles gets an empty list.
        return await _sysRoleDataScopeRep.DetachedEntities.Where(d => roleIds.Contains(d.SysRoleId)).Select(d => d.SysOrgId).Distinct().ToListAsync();
    }
}
