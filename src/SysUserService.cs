/*
 * Exposes user management as HTTP endpoints. It lists users, creates, edits and deletes them,
 * keeps each user's employee record in step, grants roles, data scopes and tenant scopes, changes
 * passwords, and imports or exports users as Excel. Write endpoints first call CheckDataScope,
 * which compares an organisation Id against the caller's data scope; that scope is read through
 * GetUserDataScopeIdList, which fills the cache service on a miss. Passwords are stored as MD5
 * digests. A new user row is written before its employee record, because the employee record
 * reuses the user Id as its own Id. Most changes also clear the user's "login" Redis entry and add
 * an audit log entry.
 */
using Furion;
using Furion.DataEncryption;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Magicodes.ExporterAndImporter.Excel;
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MiniExcelLibs;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;
using Norlavo.SYS.Core.Util;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统用户服务
/// </summary>
[ApiDescriptionSettings(Name = "User", Order = 150)]
[Route("api")]
public class SysUserService : ISysUserService, IDynamicApiController, ITransient
{
    private readonly IRepository<SysUser> _sysUserRep;
    private readonly IRepository<SysPos> _sysPosRep;
    private readonly IRepository<SysUserRole> _sysUserRoleRep;
    private readonly IRepository<SysRole> _sysRoleRep;
    private readonly ISysCacheService _sysCacheService;
    private readonly ISysEmpService _sysEmpService;
    private readonly ISysUserDataScopeService _sysUserDataScopeService;
    private readonly ISysUserRoleService _sysUserRoleService;
    private readonly ISysOrgService _sysOrgService;
    private readonly IAuditLogService _auditLogService;
    private readonly ISysUserTenantScopeService _sysUserTenantService;
    private readonly IRepository<SysUserTenantScope> _sysUserTenantRep;
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// Import rule definitions come from the SaasDbContextLocator context rather than the default
    /// one; only GetImportModels reads them.
    /// </summary>
    private readonly IRepository<WYSImportRuleDefine, SaasDbContextLocator> _wysImportRuleDefineRepository;
    /// <summary>
    /// Tenant rows come from the MultiTenantDbContextLocator context; ImportUser reads every tenant
    /// Id from here so it can grant them to group users.
    /// </summary>
    private readonly IRepository<SysTenant, MultiTenantDbContextLocator> _tenantRep;


    private readonly IRepository<SysOrg> _sysOrgRep;
    /// <summary>
    /// Business label copied into every audit log entry this service writes, so the log can be
    /// filtered by this module.
    /// </summary>
    private readonly string Business = "用户管理";
    /// <summary>
    /// Only stores the injected repositories and services; no queries run until an endpoint is
    /// called.
    /// </summary>
    public SysUserService(
        IRepository<SysUser> sysUserRep,
        IRepository<SysPos> sysPosRep,
        ISysCacheService sysCacheService,
        ISysEmpService sysEmpService,
        ISysUserDataScopeService sysUserDataScopeService,
        ISysUserRoleService sysUserRoleService,
        ISysOrgService sysOrgService,
        IAuditLogService auditLogService,
        IRepository<SysUserRole> sysUserRoleRep,
        IRepository<SysUserTenantScope> sysUserTenantRep,
        ISysUserTenantScopeService sysUserTenantService,
        IRepository<SysRole> sysRoleRep,
        IHttpContextAccessor httpContextAccessor,
        IRepository<WYSImportRuleDefine, SaasDbContextLocator> wysImportRuleDefineRepository,
        IRepository<SysTenant, MultiTenantDbContextLocator> tenantRep,
        IRepository<SysOrg> sysOrgRep)
    {
        _sysPosRep = sysPosRep;
        _sysUserRep = sysUserRep;
        _sysUserTenantService = sysUserTenantService;
        _sysCacheService = sysCacheService;
        _sysEmpService = sysEmpService;
        _sysUserDataScopeService = sysUserDataScopeService;
        _sysUserRoleService = sysUserRoleService;
        _sysOrgService = sysOrgService;
        _sysUserTenantRep = sysUserTenantRep;
        _auditLogService = auditLogService;
        _sysUserRoleRep = sysUserRoleRep;
        _sysRoleRep = sysRoleRep;
        _httpContextAccessor = httpContextAccessor;
        _wysImportRuleDefineRepository = wysImportRuleDefineRepository;
        _tenantRep = tenantRep;
        _sysOrgRep = sysOrgRep;
    }
    /// <summary>
    /// 获取用户列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpGet("sysUser/page")]
    public async Task<PageResult<UserOutput>> QueryUserPageList([FromQuery] UserPageInput input)
    {
        var pid = input.PosId.ToString();
        // Org Ids the current caller may see, read from cache or computed and then cached by
        // GetUserDataScopeIdList.
        var dataScopes = await GetUserDataScopeIdList();
        // The conditional Where overload applies the LIKE filter only when Name has non-blank
        // text, so a null or whitespace name returns all names. Rows with DELETED status and
        // SuperAdmin accounts are always excluded.
        var users = _sysUserRep
            .Where(!string.IsNullOrWhiteSpace(input.Name?.Trim()), u => EF.Functions.Like(u.Name, $"%{input.Name.Trim()}%"))
            .Where(u => u.Status != CommonStatus.DELETED)//过滤掉删除状态下的数据
            .Where(u => u.AdminType != AdminType.SuperAdmin)
            .AsQueryable();
        // A user is kept only when the OrgId on their employee record, stored as a string and
        // parsed to long inside the query, is one of the caller's data scope Ids; a user with no
        // employee record in scope is dropped.
        if (CurrentUserInfo.IsSuperAdmin)
        {
            users = users.Where(u => dataScopes.Contains(long.Parse(u.SysEmp.OrgId)));
        }
        else
        {
            users = users.Where(u => dataScopes.Contains(long.Parse(u.SysEmp.OrgId)));
        }
        // ProjectToType maps to UserOutput inside the query, and ToADPagedListAsync then applies
        // PageNo and PageSize to the filtered set.
        var output = await users
            .ProjectToType<UserOutput>()//数据适配器
            .ToADPagedListAsync(input.PageNo, input.PageSize);
        return output;
    }
    /// <summary>
    /// 获取用户列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("sysUser/GetUser")]
    public async Task<List<UserOutput>> GetUser(UserPageInput input)
    {
        var pid = input.PosId.ToString();
        var dataScopes = await GetUserDataScopeIdList();
        var users = _sysUserRep
            .Where(!string.IsNullOrWhiteSpace(input.Name?.Trim()), u => EF.Functions.Like(u.Name, $"%{input.Name.Trim()}%"))
            .Where(u => u.Status != CommonStatus.DELETED)//过滤掉删除状态下的数据
            .Where(u => u.AdminType != AdminType.SuperAdmin)
            .AsQueryable();
        if (CurrentUserInfo.IsSuperAdmin)
        {
            users = users.Where(u => dataScopes.Contains(long.Parse(u.SysEmp.OrgId)));
        }
        else
        {
            users = users.Where(u => dataScopes.Contains(long.Parse(u.SysEmp.OrgId)));
        }
        // Same filtering as the paged list but without paging: every matching row is loaded, then
        // each one is mapped to UserOutput in memory.
        var ouserList = await users.ToListAsync();
        var userinfoList = new List<UserOutput>();
        foreach (var ouserId in ouserList)
        {
            var userInfo = ouserId.Adapt<UserOutput>();
            userinfoList.Add(userInfo);
        }
        return userinfoList;
    }
    /// <summary>
    /// 增加用户
    /// </summary>
    /// <returns></returns>
    [HttpPost("sysUser/add")]
    public async Task AddUser(AddUserInput input)
    {

        // The caller must be allowed to manage the target organisation before anything is read or
        // written.
        await CheckDataScope(input.SysEmpParam.OrgId);

        // Loads every non-deleted user with this account. Only a match in the caller's tenant is a
        // duplicate (D3004); rows from other tenants stay in the list for the password check
        // below.
        var sysUsers = await _sysUserRep.Where(u => u.Account == input.Account && !u.IsDeleted, false, true).ToListAsync();
        if (sysUsers.Any(a => a.TenantId.Equals(CurrentUserInfo.TenantId)))
            throw Oops.Oh(ErrorCode.D3004);
        SysUser user = input.Adapt<SysUser>();
        // Name defaults to the lower-cased account and NickName to the account exactly as typed.
        if (string.IsNullOrEmpty(user.Name)) user.Name = user.Account.ToLower();
        if (string.IsNullOrEmpty(user.NickName)) user.NickName = user.Account;
        // A 32-character input is treated as an MD5 hex digest that is already hashed and is
        // stored as is; any other length is hashed here. For example, "abc" is hashed, while a
        // 32-character string is kept unchanged.
        user.Password = input.Password.Length == 32? input.Password : MD5Encryption.Encrypt(input.Password);
        // The new digest may not equal the stored password of any other row with the same account,
        // in any tenant loaded above.
        if (sysUsers.Any(a => user.Password.Equals(a.Password)))
        {
            throw Oops.Oh("此密码无法使用，请更换密码");
        }
        // InsertNowAsync writes at once, so the database Id is known before the employee record
        // and role links that reference it are created.
        var newUser = await _sysUserRep.InsertNowAsync(user);

        // The employee record takes the new user's Id as its own Id, tying the two rows together
        // one to one.
        input.SysEmpParam.Id = newUser.Entity.Id.ToString();
        await _sysEmpService.AddOrUpdate(input.SysEmpParam);
        // Roles are linked to positions by equal Code: a position with Code X grants the role
        // whose Code is X. The role query is skipped when none of the positions were found.
        var poslst = await _sysPosRep.DetachedEntities.Where(p => input.SysEmpParam.PosIdList.Contains(p.Id)).ToListAsync();
        List<string> posCodes = poslst.Select(p => p.Code).ToList();
        List<SysRole> roles;
        if (posCodes.Count > 0)
            roles = await _sysRoleRep.DetachedEntities.Where(r => posCodes.Contains(r.Code)).ToListAsync();
        else
            roles = new List<SysRole>();
        List<SysUserRole> addroles = new List<SysUserRole>();
        foreach (var pos in poslst)
        {
            // A position with no role of the same code grants nothing; if several roles share a
            // code, only the first one found is linked.
            var role = roles.FirstOrDefault(p => p.Code == pos.Code);
            if (role != null)
            {
                addroles.Add(new SysUserRole() { SysUserId = newUser.Entity.Id, SysRoleId = role.Id });
            }
        }
        if (addroles.Count > 0) await _sysUserRoleRep.InsertNowAsync(addroles);
        // The audit entry carries the inserted entity, including the password digest set above.
        await _auditLogService.SaveLogAsync(new AuditLogDto<SysUser>
        {
            Business = Business,
            EventType = Core.Enum.EventTypeEnum.Add,
            Entity = user,
        });
    }

    /// <summary>
    /// 删除用户
    /// </summary>
    /// <returns></returns>
    [HttpPost("sysUser/delete")]
    public async Task DeleteUser(DeleteUserInput input)
    {
        // The scope check uses the organisation the target user belongs to now, read from their
        // employee record.
        await CheckDataScope((await _sysEmpService.GetEmpOrgId(input.Id)).ToString());
        // Missing user gives D3003. SysAdmin and SuperAdmin accounts and the caller's own account
        // cannot be deleted.
        var user = await _sysUserRep.FirstOrDefaultAsync(u => u.Id == input.Id, false) ?? throw Oops.Oh(ErrorCode.D3003);
        if (user.AdminType == AdminType.SysAdmin) throw Oops.Oh(ErrorCode.D1015);
        if (user.AdminType == AdminType.SuperAdmin) throw Oops.Oh(ErrorCode.D1020);
        if (user.Id == CurrentUserInfo.UserId) throw Oops.Oh(ErrorCode.D1002);

        // The user is flagged deleted first; their employee record, role links and personal data
        // scope are then removed, and the login Redis entry for the Id is cleared so open sessions
        // see the change.
        await user.DeleteAsync();//设置删除状态
        await _sysEmpService.DeleteEmpInfoByUserId(input.Id);
        await _sysUserRoleService.DeleteUserRoleListByUserId(input.Id);
        await _sysUserDataScopeService.DeleteUserDataScopeListByUserId(input.Id);
        RedisClientHelper.ClearRedis(input.Id.ToString(), "login");

        await _auditLogService.SaveLogAsync(new AuditLogDto<SysUser>
        {
            Business = Business,
            EventType = Core.Enum.EventTypeEnum.Del,
            Entity = user,
        });

    }


    /// <summary>
    /// 更新用户
    /// </summary>
    /// <returns></returns>
    [HttpPost("sysUser/edit")]
    public async Task UpdateUser(UpdateUserInput input)
    {
        // Two checks: the caller must cover both the organisation the user is in now and the one
        // the edit moves them to.
        await CheckDataScope((await _sysEmpService.GetEmpOrgId(input.Id)).ToString());
        await CheckDataScope(input.SysEmpParam.OrgId);

        // Untracked snapshot used for the audit diff. It is null when the account is being
        // changed, because it must match both the Id and the new account.
        var beUser = await _sysUserRep.DetachedEntities.SingleOrDefaultAsync(u => u.Account == input.Account && u.Id == input.Id);

        var adUser = await _sysUserRep.SingleOrDefaultAsync(u => u.Account == input.Account && u.Id != input.Id);


        // An account is a duplicate only when another user in the caller's tenant already has it.
        var isExist = await _sysUserRep.CountAsync(u => u.Account == input.Account && u.Id != input.Id &&u.TenantId == CurrentUserInfo.TenantId, false);
        if (isExist > 0) throw Oops.Oh(ErrorCode.D3004);
        var user = input.Adapt<SysUser>();

        // Password, Status and AdminType are excluded from the update, so this form cannot change
        // them; ChangeUserStatus and the password endpoints handle those.
        await user.UpdateExcludeAsync(new[] { "Password", "Status", "AdminType" }, true);

        input.SysEmpParam.Id = user.Id.ToString();
        await _sysEmpService.AddOrUpdate(input.SysEmpParam);
        // Clears the login cache so changed details are read fresh on the next request.
        RedisClientHelper.ClearRedis(input.Id.ToString(), "login");
        await _auditLogService.SaveLogAsync(new AuditLogDto<SysUser>
        {
            EventType = Core.Enum.EventTypeEnum.Edit,
            Business = Business,
            Description = PropertyInfoUtil.DifferenceComparison<SysUser, SysUser>(beUser, user,new List<String>())
        });
    }
    /// <summary>
    /// 获取用户
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [HttpGet("sysUser/detail")]
    public async Task<UserOutput> GetUser(long id)
    {
        // Returns null when no user has the Id; employee info is filled in only when one is found.
        var user = await _sysUserRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == id);
        var userDto = user.Adapt<UserOutput>();
        if (userDto != null)
        {
            userDto.SysEmpInfo = await _sysEmpService.GetEmpInfo(user.Id);
        }
        return userDto;
    }
    /// <summary>
    /// 获取超管账号
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [HttpGet("sysUser/detailbyadmintype")]
    public async Task<UserTypeOutput> GetUserByAdminType(long id)
    {
        // Matches only non-deleted GroupSuperAdmin accounts, so any other admin type returns null.
        var user = await _sysUserRep.Where(u => u.Id == id && u.AdminType == AdminType.GroupSuperAdmin && !u.IsDeleted, false, true)
           .FirstOrDefaultAsync();
        var userDto = user.Adapt<UserTypeOutput>();
        // IsSuperJTAccount is set only when the account was created by a user named "superadmin",
        // compared without regard to case.
        if (userDto != null && userDto.CreatedUserName.ToLower() == "superadmin")
        {
            userDto.IsSuperJTAccount = true;
        }
        return userDto;
    }

    /// <summary>
    /// 改变用户状态
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("sysUser/changeStatus")]
    public async Task ChangeUserStatus(UpdateUserStatusInput input)
    {
        // SysAdmin accounts cannot be switched (D1016), and the status must be a defined
        // CommonStatus value (D1039). The new value is then set on the entity the repository
        // returned.
        var user = await _sysUserRep.FirstOrDefaultAsync(u => u.Id == input.Id);
        if (user.AdminType == AdminType.SysAdmin) throw Oops.Oh(ErrorCode.D1016);
        if (!Enum.IsDefined(typeof(CommonStatus), input.Status)) throw Oops.Oh(ErrorCode.D1039);
        user.Status = input.Status;
        RedisClientHelper.ClearRedis(input.Id.ToString(), "login");
    }

    /// <summary>
    /// 赋权用户角色
    /// </summary>
    /// <returns></returns>
    [HttpPost("sysUser/grantRole")]
    public async Task GrantUserRole(UpdateUserRoleDataInput input)
    {
        // The role links are copied before granting so the audit entry can list roles added and
        // removed.
        var beforeRole = await _sysUserRoleRep.DetachedEntities.Where(u => u.SysUserId == input.Id).ToListAsync();
        var user = await _sysUserRep.FirstOrDefaultAsync(u => u.Id == input.Id);
        if (user.AdminType == AdminType.SysAdmin) throw Oops.Oh(ErrorCode.D1024);
        if (user.AdminType == AdminType.SuperAdmin) throw Oops.Oh(ErrorCode.D1009);
        // The scope check runs after the admin-type checks, so SysAdmin and SuperAdmin targets
        // fail first with their own codes.
        await CheckDataScope((await _sysEmpService.GetEmpOrgId(input.Id)).ToString());
        await _sysUserRoleService.GrantRole(input);
        // The cached permissions and the login token are cleared so the new roles apply on the
        // next request.
        await _sysCacheService.RemovePermission(input.Id);
        // 清除token
        RedisClientHelper.ClearRedis(input.Id.ToString(), "login");
        var beforeRoleIds = beforeRole.Select(u => u.SysRoleId).ToList();
        // Set differences between old and new role Ids; for example, before [1,2] and granted
        // [2,3] give addIds [3] and removedIds [1].
        var addIds = input.GrantRoleIdList.Except(beforeRoleIds).ToArray();
        var removedIds = beforeRoleIds.Except(input.GrantRoleIdList).ToArray();
        // Role names, not Ids, are written to the audit change fields, joined with commas.
        var menuAdd = await _sysRoleRep.DetachedEntities.Where(u => addIds.Contains(u.Id)).Select(p => p.Name).ToListAsync();
        var menuDel = await _sysRoleRep.DetachedEntities.Where(u => removedIds.Contains(u.Id)).Select(p => p.Name).ToListAsync();
        await _auditLogService.SaveLogAsync(new AuditLogDto<SysUser>
        {
            EventType = Core.Enum.EventTypeEnum.Batchedit,
            Business = Business,
            ChangeAdd = string.Join(",", menuAdd),
            ChangeDel = string.Join(",", menuDel)
        });
    }
    /// <summary>
    /// 赋权用户数据范围
    /// </summary>
    /// <returns></returns>
    [HttpPost("sysUser/grantData")]
    public async Task GrantUserData(UpdateUserRoleDataInput input)
    {
        // Drops the cached data scope under "datascope_{id}" first, so the next
        // GetUserDataScopeIdList call rebuilds it from the new grant.
        await _sysCacheService.RemoveAsync("datascope_" + $"{input.Id}");
        await CheckDataScope((await _sysEmpService.GetEmpOrgId(input.Id)).ToString());
        await _sysUserDataScopeService.GrantData(input);
        RedisClientHelper.ClearRedis(input.Id.ToString(), "login");
    }
    /// <summary>
    /// 修改用户基本资料
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("sysUser/updateInfo")]
    public async Task UpdateUserInfo(UpdateUserBaseInfoInput input)
    {
        // A user editing their own profile skips the scope check. Only the six listed columns are
        // written, so other fields on the mapped entity are ignored.
        if (input.Id != CurrentUserInfo.UserId) await CheckDataScope((await _sysEmpService.GetEmpOrgId(input.Id)).ToString());
        var user = input.Adapt<SysUser>();
        await user.UpdateIncludeAsync(new[] { "NickName", "Phone", "Email", "Sex", "Birthday", "Tel" });
    }

    /// <summary>
    /// 变更用户密码
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("sysUser/updatePwd")]
    public async Task UpdateUserPwd(ChangePasswordUserInput input)
    {
        // Resets the password of the user given by input.Id after checking their old password. The
        // old value follows the same rule as AddUser: a 32-character input counts as a digest.
        var b = await _sysUserRep.Where(u => u.Id == input.Id, false, true).FirstOrDefaultAsync();
        SysUser user = b;

        var oldpwd= input.Password.Length == 32 ? input.Password : MD5Encryption.Encrypt(input.Password);

        if (oldpwd != user.Password) throw Oops.Oh(ErrorCode.D3000);
        // The new password is always hashed, even when it is 32 characters long.
        user.Password = MD5Encryption.Encrypt(input.NewPassword);
        // Other non-deleted rows with the same account, in any tenant, may not share the new
        // digest.
        var sysUsers = await _sysUserRep.Where(u => u.Account == user.Account && u.Id != user.Id && !u.IsDeleted, false, true).ToListAsync();

        if (sysUsers.Any(a => user.Password.Equals(a.Password)))
        {
            throw Oops.Oh("此密码无法使用，请更换密码");
        }

        await _sysUserRep.UpdateAsync(user);
    }
    /// <summary>
    /// 修改自身用户密码
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("sysUser/updateCurrentPwd")]
    public async Task UpdateCurrentUserPwd(ChangePasswordUserInput input)
    {
        // Same flow as UpdateUserPwd, but the user always comes from the current login, and the
        // new digest is assigned only after the reuse check passes.
        var b = await _sysUserRep.Where(u => u.Id == CurrentUserInfo.UserId, false, true).FirstOrDefaultAsync();
        SysUser user = b;
        var oldpwd = input.Password.Length == 32 ? input.Password : MD5Encryption.Encrypt(input.Password);
        if (oldpwd != user.Password) throw Oops.Oh(ErrorCode.D3000);
        var sysUsers = await _sysUserRep.Where(u => u.Account == user.Account && u.Id != user.Id && !u.IsDeleted, false, true).ToListAsync();
        var newPwd = MD5Encryption.Encrypt(input.NewPassword);
        if (sysUsers.Any(a => newPwd.Equals(a.Password)))
        {
            throw Oops.Oh("此密码无法使用，请更换密码");
        }
        user.Password = newPwd;
        await _sysUserRep.UpdateAsync(user);
    }
    /// <summary>
    /// 获取用户拥有角色
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpGet("sysUser/ownRole")]
    public async Task<List<long>> GetUserOwnRole([FromQuery] QueryUserInput input)
    {
        return await _sysUserRoleService.GetUserRoleIdList(input.Id);
    }
    //sysUser/ownTentantRole
    [HttpGet("sysUser/ownTentantRole")]
    public async Task<List<string>> GetUserTentantOwnRole([FromQuery] QueryUserInput input)
    {
        // Role keys are built as "tenantId-roleId", for example tenant 5 and role 9 give "5-9".
        // Only tenants in the user's tenant scope and enabled, non-deleted roles are included.
        List<long> tenantsIds =await _sysUserTenantRep.DetachedEntities.Where(p => p.SysUserId == input.Id).Select(p => p.SysTenantId).ToListAsync();
        return await _sysUserRoleRep.Where(u => u.SysUserId == input.Id&& tenantsIds.ToArray().Contains((long)(u.TenantId)) &&u.SysRole.Status == CommonStatus.ENABLE && !u.SysRole.IsDeleted, null, true).Select(u => u.TenantId + "-" + u.SysRoleId).ToListAsync();

    }
    //sysUser/grantTenantRole
    /// <summary>
    /// 赋权用户租户角色
    /// </summary>
    /// <returns></returns>
    [HttpPost("sysUser/grantTenantRole")]
    public async Task GrantUserTenantRole(UpdateUserRoleByTenantDataInput input) 
    {
        // Keeps only entries containing "-", the "tenantId-roleId" form read back by
        // GetUserTenantOwnRole, before they are handed to the role service.
        input.GrantRoleIdtTentList = input.GrantRoleIdtTentList.Where(p => p.Contains("-")).ToList();
        await _sysUserRoleService.GrantTentantRole(input);
        // Each affected user's permission cache is cleared so the change takes effect right away.
        foreach (var item in input.Ids)
        {
            //redis 当前登录人授权变更 指定清除缓存防止立即生效
            await _sysCacheService.RemovePermission(item);
        }

    }
    /// <summary>
    /// 获取用户拥有租户范围
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpGet("sysUser/ownTenant")]
    public async Task<List<long>> GetUserOwnTenant([FromQuery] QueryUserInput input)
    {
        return await _sysUserTenantService.GetUserTenantScopeIdList(input.Id);
    }
    /// <summary>
    /// 赋权用户租户范围
    /// </summary>
    /// <returns></returns>
    [HttpPost("sysUser/grantenant")]
    public async Task GrantUserTenant(UpdateUserTenantDataInput input)
    {
        await _sysUserTenantService.GrantData(input);

        // Clears cached permissions for every user whose tenant scope was just granted.
        foreach (var item in input.Ids)
        {
            //redis 当前登录人授权变更 指定清除缓存防止立即生效
            await _sysCacheService.RemovePermission(item);
        }
    }

    /// <summary>
    /// 获取用户拥有数据范围
    /// </summary>

    /// <returns></returns>
    [HttpGet("sysUser/ownData")]
    public async Task<List<long>> GetUserOwnData([FromQuery] QueryUserInput input)
    {
        return await _sysUserDataScopeService.GetUserDataScopeIdList(input.Id);
    }

    /// <summary>
    /// 重置用户密码
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("sysUser/resetPwd")]
    public async Task ResetUserPwd(QueryUserInput input)
    {
        // Sets the password to the MD5 of the configured DefaultPassword, falling back to the
        // fixed literal when that setting is missing.
        await CheckDataScope((await _sysEmpService.GetEmpOrgId(input.Id)).ToString());
        var user = await _sysUserRep.FirstOrDefaultAsync(u => u.Id == input.Id);
        user.Password = MD5Encryption.Encrypt(App.Configuration["DefaultPassword"] ?? "123456");

        // The audit description names the user whose password was reset.
        await _auditLogService.SaveLogAsync(new AuditLogDto<SysUser>
        {
            EventType = Core.Enum.EventTypeEnum.CustomEvent,
            Business = Business,
            Description = $"重置用户[{user.Name}]得密码"
        });
    }

    /// <summary>
    /// 修改用户头像
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("sysUser/updateAvatar")]
    public async Task UpdateAvatar(UploadAvatarInput input)
    {
        var user = await _sysUserRep.FirstOrDefaultAsync(u => u.Id == input.Id);
        // The new avatar is stored as a string, and the login cache is cleared so it shows on the
        // next request.
        user.Avatar = input.Avatar.ToString();
        // 清除用户缓存
        RedisClientHelper.ClearRedis(input.Id.ToString(), "login");
    }


    /// <summary>
    /// 获取用户选择器（可指定角色和排除特定用户）
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpGet("sysUser/selector")]
    public async Task<List<UserOutput>> GetUserSelector([FromQuery] UserSelectorInput input)
    {
        // Unlike the paged list, this excludes SysAdmin rather than SuperAdmin accounts and
        // applies no data scope filter; only the name and DELETED status filters apply.
        var users = _sysUserRep.DetachedEntities.Where(!string.IsNullOrWhiteSpace(input.Name?.Trim()), u => EF.Functions.Like(u.Name, $"%{input.Name.Trim()}%"))
            .Where(u => u.Status != CommonStatus.DELETED)//过滤掉删除状态下的数据
            .Where(u => u.AdminType != AdminType.SysAdmin).AsQueryable();
        var userlist = await users.ToListAsync();
        var outuser = userlist.Adapt<List<UserOutput>>();
        return outuser;
    }
    /// <summary>
    /// 获取用户列表
    /// </summary>
    /// <returns></returns>
    [HttpGet("sysUser/userList")]
    public async Task<List<UserOutput>> GetSysUserList()
    {
        // Returns every user row, untracked, with no status, admin or scope filter.
        var userOut = await _sysUserRep.DetachedEntities.ToListAsync();
        return userOut.Adapt<List<UserOutput>>();
    }
    /// <summary>
    /// 导出用户
    /// </summary>
    /// <returns></returns>
    [HttpGet("sysUser/export")]
    public async Task<IActionResult> ExportUser()
    {
        // Every user row is exported to an in-memory xlsx. The file name is the local time
        // formatted as yyyyMMdd_HHmmss followed by _user.xlsx.
        var users = await _sysUserRep.DetachedEntities.ToListAsync();
        //创建工具类实例
        var exporter = new ExcelExporter();
        var result = await exporter.ExportAsByteArray(users);
        var memoryStream = new MemoryStream(result);
        // 设置文件名和扩展名
        var fileName = $"{DateTime.Now:yyyyMMdd_HHmmss}_user.xlsx";
        // 创建一个新的FileStreamResult对象，传入MemoryStream对象
        var taskVal = new FileStreamResult(memoryStream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
        {
            FileDownloadName = fileName
        };

        return await Task.FromResult(taskVal);
    }
    /// <summary>
    /// Runs inside an ambient unit-of-work transaction. Reads a multipart form: the first file is
    /// the workbook, and "Id" selects the import rule set, which becomes 0 when it cannot be
    /// parsed.
    /// </summary>
    [HttpPost("sysUser/import")]
    [Furion.DatabaseAccessor.UnitOfWork(UseAmbientTransaction = true)]
    public async Task ImportUser()
    {
        var request = _httpContextAccessor.HttpContext?.Request;
        var form = await request?.ReadFormAsync();
        var files = form.Files;
        var file = files[0];
        var id = form["Id"].ToString();
        var Id = long.TryParse(id, out var value) ? value : 0;
        var storageIdStr = form["storageId"].ToString();
        var storageIdL = long.TryParse(storageIdStr, out var sId) ? sId : 0;
        // The sheet is turned into typed rows using the column mapping that GetImportModels builds
        // from the rule set.
        var sheet = ExcelImportHelper.GetSheet(file.OpenReadStream(), file.FileName);
        var importModels = GetImportModels<UserImportDto>(Id, sheet);

        var AddUsers = new List<SysUser>();
        var orgNames = importModels.Select(a => a.SysEmpParam.OrgName).Distinct().ToList();
        var orgLists = await _sysOrgRep.DetachedEntities.ToListAsync();

        // Organisation name to Id string. When two organisations share a name, the first one
        // loaded wins.
        var orgDict = orgLists.GroupBy(o => o.Name).ToDictionary(g => g.Key, g => g.First().Id.ToString());
        var posIdLists = importModels.Select(a => a.SysEmpParam.PosName).Distinct().ToList();
        var poslst = await _sysPosRep.DetachedEntities.Where(p => posIdLists.Contains(p.Name)).ToListAsync();
        var roles = await _sysRoleRep.DetachedEntities.ToListAsync();
        // Position name to role Id, linked by equal Code. Positions with no matching role are
        // dropped, and for repeated names the first one wins.
        var posRoleDict = poslst.Select(pos => (Pos: pos, Role: roles.FirstOrDefault(r => r.Code == pos.Code)))  // 安全投影（含 null）
                                .Where(x => x.Role != null)                                                     // 去掉找不到角色的
                                .GroupBy(x => x.Pos.Name).ToDictionary(g => g.Key, g => g.First().Role.Id);    // 名字 → Id 映射

        var addRolesBatch = new List<SysUserRole>();  // ★ 批量角色关系
        var auditLogsBatch = new List<AuditLogDto<SysUser>>(); // ★ 批量审计日志
        //可访问租户
        var tenantUserId = new UpdateUserTenantDataInput();
        // tenantUserId is given every tenant Id and tenantUser2 only the caller's tenant; users
        // are added to one of the two in the loop below.
        var tenants = await _tenantRep.DetachedEntities.ToListAsync();
        tenantUserId.GrantTenantIdList = tenants.Select(t => t.Id ).ToList();
        var tenantUser2 = new UpdateUserTenantDataInput();
        tenantUser2.GrantTenantIdList.Add(CurrentUserInfo.TenantId);
        // The first pass checks every account before any insert, so one duplicate in the caller's
        // tenant stops the whole import. The message uses a 1-based row number, so the third row
        // reports 3.
        foreach (var (item, i) in importModels.Select((v, i) => (v, i)))
        {
            var user = item.UserDto.Adapt<SysUser>();
            var isExist = await _sysUserRep.Where(u => u.Account == user.Account && !u.IsDeleted, false, true).ToListAsync();
            if (isExist.Any(a => a.TenantId.Equals(CurrentUserInfo.TenantId)))
                throw Oops.Oh("第" + (i + 1) + "个账号" + user.Account + "已存在");
        }
        foreach (var (item, i) in importModels.Select((v, i) => (v, i)))
        {
            var user = item.UserDto.Adapt<SysUser>();
            // The Id is generated in code by YitIdHelper, so it is known before the insert.
            user.Id = YitIdHelper.NextId();
            user.Name ??= user.Account.ToLower();
            user.NickName ??= user.Account;
            // A blank password falls back to the configured default. Imported passwords are always
            // hashed, with no 32-character digest rule.
            user.Password = MD5Encryption.Encrypt(string.IsNullOrEmpty(user.Password) ? App.Configuration["DefaultPassword"] ?? "123456" : user.Password);
            await _sysUserRep.InsertNowAsync(user);
            // An unknown organisation name gives OrgId "0"; an unknown position name adds position
            // Id 0 below.
            item.SysEmpParam.OrgId = orgDict.TryGetValue(item.SysEmpParam.OrgName, out var orgId) ? orgId : "0";
            item.SysEmpParam.Id = user.Id.ToString();
            item.SysEmpParam.PosIdList.Add(poslst.FirstOrDefault(p => p.Name == item.SysEmpParam.PosName)?.Id ?? 0);
            // 员工/组织/角色
            await _sysEmpService.AddOrUpdate(item.SysEmpParam);
            // Each imported user's personal data scope is set to their own organisation;
            // long.Parse needs OrgId to be numeric.
            var input = new UpdateUserRoleDataInput() { GrantOrgIdList = new List<long>() { long.Parse(item.SysEmpParam.OrgId) }, Id = user.Id };
            await _sysUserDataScopeService.GrantData(input);
            if (posRoleDict.TryGetValue(item.SysEmpParam.PosName, out var roleId))
            {
                addRolesBatch.Add(new SysUserRole { SysUserId = user.Id, SysRoleId = roleId });
            }
            // 授权租户和系统管理员租户不一样 所有授权本租户和指定租户
            if (user.GroupUser == 1)
            {
                tenantUserId.Ids.Add(user.Id);
            }
            else
            {
                tenantUser2.Ids.Add(user.Id);
            }
            //添加一条审计日志
            auditLogsBatch.Add(new AuditLogDto<SysUser>
            {
                Business = Business,
                EventType = Core.Enum.EventTypeEnum.Add,
                Entity = user
            });
        }
        // Tenant grants run once per group after the loop and are skipped when that group has no
        // users.
        if (tenantUserId.Ids.Any())
        {
            await _sysUserTenantService.GrantData(tenantUserId);
        }
        if (tenantUser2.Ids.Any())
        {
            await _sysUserTenantService.GrantData(tenantUser2);
        }
        if (addRolesBatch.Count > 0)
            await _sysUserRoleRep.InsertNowAsync(addRolesBatch);
        // Audit entries are saved concurrently, so the order in which they are written is not
        // fixed.
        await Parallel.ForEachAsync(auditLogsBatch, async (log, token) =>
        {
            await _auditLogService.SaveLogAsync(log);
        });
    }

    private List<T> GetImportModels<T>(long id, ISheet sheet) where T : ExcelImportModel
    {
        // Loads the non-deleted rule rows for the rule set Id; an Id with no rules gives an empty
        // setting.
        var ruleList = _wysImportRuleDefineRepository.DetachedEntities.Where(a => a.WysImportRuleId == id && a.IsDeleted == false).ToList();
        var setting = new ExcelSettingModel(ruleList);
        // Each rule becomes (table name, (field, description)); SheetToSetModels uses these to map
        // sheet columns to properties of T.
        var tableMapList = new List<(string tableName, (string tableField, string fieldDesc) data)>();
        ruleList.ForEach(a =>
        {
            var tableName = a.SysTableName;
            var tableField = a.SysTableField;
            var fieldDesc = a.FieldDesc;
            tableMapList.Add((tableName, (tableField, fieldDesc)));
        });
        setting.TableMapList = tableMapList;
        var importModels = ExcelImportHelper.SheetToSetModels<T>(sheet, setting);
        return importModels;
    }

    #region 认证服务调用方法
    /// <summary>
    /// 通过用户Id获取用户信息
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    [NonAction]
    public async Task<SysUser> GetUserById(long userId)
    {
        // Returns null when no user has the Id.
        var user = await _sysUserRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == userId);
        return user;
    }

    /// <summary>
    /// 保存授权认证的用户信息
    /// </summary>
    /// <param name="authUser"></param>
    /// <param name="sysUser"></param>
    /// <returns></returns>
    [NonAction]
    public async Task SaveAuthUserToUser(AuthUserInput authUser, CreateUserInput sysUser)
    {
        // Creates a local user for an external login. It is always NotAdmin, and Name and NickName
        // both take the external nickname.
        var user = sysUser.Adapt<SysUser>();
        user.AdminType = AdminType.NotAdmin;
        var isExist = await _sysUserRep.DetachedEntities.CountAsync(u => u.Account == authUser.Username);
        // When the username is already taken, the current DateTime.Now.Ticks is appended, so an
        // existing "alice" becomes "alice" followed by the tick count.
        user.Account = isExist > 0 ? authUser.Username + DateTime.Now.Ticks.ToString() : authUser.Username;
        user.Name = user.NickName = authUser.Nickname;
        user.Email = authUser.Email;
        user.Sex = authUser.Gender;
        await user.InsertAsync();
    }

    /// <summary>
    /// 获取用户的数据范围
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    [NonAction]
    public async Task<List<long>> GetUserDataScopeIdList(long userId)
    {
        //获取缓存
        var dataScopes = await _sysCacheService.GetDataScope(userId);
        // A missing or empty cached list is rebuilt, so an empty result is recomputed on every
        // call.
        if (dataScopes == null || dataScopes.Count < 1)
        {
            //读取(个人+角色)数据范围的并集作为当前用户的数据权限
            if (!CurrentUserInfo.IsSuperAdmin)
            {
                //获取用户机构Id
                var orgId = await _sysEmpService.GetEmpOrgId(userId);
                //读取个人数据范围
                var userDataScopeIdListForUser = await _sysUserDataScopeService.GetUserDataScopeIdList(userId);
                //读取角色数据范围
                var userDataScopeIdListForRole = await _sysUserRoleService.GetUserRoleDataScopeIdList(userId, orgId);
                // Union of personal and role scopes without duplicates; personal [10,20] and role
                // [20,30] give [10,20,30].
                dataScopes = userDataScopeIdListForUser.Concat(userDataScopeIdListForRole).Distinct().ToList();
            }
            else
                dataScopes = await _sysOrgService.GetAllDataScopeIdList();
            //更新缓存
            await _sysCacheService.SetDataScope(userId, dataScopes);
        }
        return dataScopes;
    }

    /// <summary>
    /// 获取用户的数据范围（重载-当前用户）
    /// </summary>
    /// <returns></returns>
    [NonAction]
    public async Task<List<long>> GetUserDataScopeIdList()
    {
        // Overload that reads the current login's user Id from CurrentUserInfo.
        return await GetUserDataScopeIdList(CurrentUserInfo.UserId);
    }
    /// <summary>
    /// 校验数据范围
    /// </summary>
    /// <returns></returns>
    private async Task CheckDataScope(string orgId)
    {
        // Super admins skip the check. For others, a non-null orgId must parse as a long and
        // appear in their data scope, or D1014 is thrown. A null orgId skips the membership test,
        // and an orgId that is not a number makes long.Parse throw.
        if (!CurrentUserInfo.IsSuperAdmin)
        {
            var dataScopes = await GetUserDataScopeIdList(CurrentUserInfo.UserId);
            if (dataScopes == null || orgId != null && !dataScopes.Any(u => u.Equals(long.Parse(orgId))))
                throw Oops.Oh(ErrorCode.D1014);
        }
    }
    #endregion
}
