/*
 * Contract for user administration: paging and lookup; adding, updating and deleting users; status
 * and password changes; the avatar; Excel export and import; granting roles, data scopes and
 * tenants; and reading a user's visible organization Ids.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 系统用户服务
/// </summary>
public interface ISysUserService
{
    Task<PageResult<UserOutput>> QueryUserPageList(UserPageInput input);

    /// <summary>
    /// Returns a list filtered by the page input; the overload taking an Id returns a single user.
    /// </summary>
    Task<List<UserOutput>> GetUser(UserPageInput input);

    Task AddUser(AddUserInput input);

    Task DeleteUser(DeleteUserInput input);

    Task UpdateUser(UpdateUserInput input);

    Task<UserOutput> GetUser(long id);

    Task<UserTypeOutput> GetUserByAdminType(long id);

    Task ChangeUserStatus(UpdateUserStatusInput input);

    Task GrantUserRole(UpdateUserRoleDataInput input);

    /// <summary>
    /// Takes the same input type as GrantUserRole.
    /// </summary>
    Task GrantUserData(UpdateUserRoleDataInput input);

    Task UpdateUserInfo(UpdateUserBaseInfoInput input);

    Task UpdateUserPwd(ChangePasswordUserInput input);

    Task UpdateCurrentUserPwd(ChangePasswordUserInput input);

    Task<List<long>> GetUserOwnRole(QueryUserInput input);

    Task<List<string>> GetUserTentantOwnRole(QueryUserInput input);

    Task GrantUserTenantRole(UpdateUserRoleByTenantDataInput input);

    Task<List<long>> GetUserOwnTenant(QueryUserInput input);

    Task GrantUserTenant(UpdateUserTenantDataInput input);

    Task<List<long>> GetUserOwnData(QueryUserInput input);

    Task ResetUserPwd(QueryUserInput input);

    Task UpdateAvatar(UploadAvatarInput input);

    Task<List<UserOutput>> GetUserSelector(UserSelectorInput input);

    Task<List<UserOutput>> GetSysUserList();

    /// <summary>
    /// Returns an action result, so the service itself builds the file response.
    /// </summary>
    Task<IActionResult> ExportUser();

    Task ImportUser();

    Task<SysUser> GetUserById(long userId);

    /// <summary>
    /// Creates a user from external authorization data together with extra fields such as the phone
    /// number.
    /// </summary>
    Task SaveAuthUserToUser(AuthUserInput authUser, CreateUserInput sysUser);

    Task<List<long>> GetUserDataScopeIdList(long userId);

    Task<List<long>> GetUserDataScopeIdList();
}
