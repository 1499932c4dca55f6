/*
 * Manages user-role links: granting roles globally or per tenant, listing and removing a user's
 * roles, and resolving role data scopes.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 用户角色服务
/// </summary>
public interface ISysUserRoleService
{
    Task GrantRole(UpdateUserRoleDataInput input);

    Task<List<long>> GetUserRoleIdList(long userId);

    Task GrantTentantRole(UpdateUserRoleByTenantDataInput input);

    Task DeleteUserRoleListByUserId(long userId);

    Task<List<long>> GetUserRoleDataScopeIdList(long userId, long orgId);
}
