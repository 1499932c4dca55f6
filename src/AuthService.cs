/*
 * Serves the captcha and login endpoints. Anonymous callers fetch and check a click-word captcha,
 * then log in with account and password to get a signed JWT. Later calls read that token back
 * through CurrentUserInfo. Login looks for an undeleted user while bypassing the context's query
 * filters, optionally narrowed to one tenant by code, and builds the token from the user and their
 * employee organization. The current user's profile is cached in Redis under login_{UserId} for an
 * hour, and logout passes the user id and the login prefix to RedisClientHelper.ClearRedis.
 */
using System.Security.Claims;
using System.Text;
using Furion;
using Furion.DatabaseAccessor;
using Furion.DataEncryption;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Util;

namespace Norlavo.SYS.Application;

/// <summary>
/// 登录授权服务
/// </summary>
[ApiDescriptionSettings(Name = "Auth", Order = 160)]
public class AuthService : IAuthService, IDynamicApiController, ITransient
{
    private readonly IRepository<SysUser> _sysUserRep;
    /// <summary>
    /// Bound to the MultiTenant locator, so tenant lookups go through that locator's context rather
    /// than the default one.
    /// </summary>
    private readonly IRepository<SysTenant, MultiTenantDbContextLocator> _sysTenantRep;
    private readonly IClickWordCaptcha _captcha;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ISysEmpService _sysEmpService;

    public AuthService(IRepository<SysUser> sysUserRep,
        IRepository<SysTenant, MultiTenantDbContextLocator> sysTenantRep,
        IClickWordCaptcha captcha,
        IHttpContextAccessor httpContextAccessor,
        ISysEmpService sysEmpService)
    {
        _sysUserRep = sysUserRep;
        _sysTenantRep = sysTenantRep;
        _captcha = captcha;
        _httpContextAccessor = httpContextAccessor;
        _sysEmpService = sysEmpService;
    }

    /// <summary>
    /// 获取点选文字验证码
    /// </summary>
    [AllowAnonymous]
    public Task<ClickWordCaptchaResult> GetCaptcha() => _captcha.CreateCaptchaImage(_captcha.RandomCode(6), 310, 155);

    /// <summary>
    /// 校验验证码
    /// </summary>
    [AllowAnonymous]
    public Task<ClickWordCaptchaResult> VerificationCode(ClickWordCaptchaInput input) => _captcha.CheckCode(input);

    /// <summary>
    /// 是否开启验证码（设置 Captcha:Open）
    /// </summary>
    [AllowAnonymous]
    public Task<bool> GetCaptchaOpen() => Task.FromResult(App.Configuration.GetValue<bool>("Captcha:Open"));

    /// <summary>
    /// 用户登录：账号与密码（32 位视为 MD5，其它先做 MD5）在所有租户中查找，TenantCode 有值时只在该租户中查找；
    /// 返回 JWT 和用户信息
    /// </summary>
    [AllowAnonymous]
    public async Task<dynamic> LoginAsync([FromBody] LoginInput input)
    {
        // A 32-character password is taken as already hashed and compared as is; any other length
        // is MD5-hashed first, so a plain password exactly 32 characters long is compared
        // unhashed.
        var password = input.Password.Length == 32 ? input.Password : MD5Encryption.Encrypt(input.Password);
        // ignoreQueryFilters drops both the soft-delete and the tenant filters, so IsDeleted is
        // checked here by hand and the search spans every tenant.
        var users = _sysUserRep.Where(u => u.Account == input.Account && u.Password == password && !u.IsDeleted, ignoreQueryFilters: true);
        if (!string.IsNullOrWhiteSpace(input.TenantCode))
        {
            var tenant = await _sysTenantRep.FirstOrDefaultAsync(t => t.Code == input.TenantCode, false);
            // An unknown tenant code gives -1, so the query is narrowed to TenantId -1 instead of
            // being left open to every tenant.
            var tenantId = tenant?.Id ?? -1;
            users = users.Where(u => u.TenantId == tenantId);
        }
        // With no tenant code, if the same account and password exist in several tenants,
        // whichever row the database returns first is used.
        var user = await users.FirstOrDefaultAsync();
        if (user == null) throw Oops.Oh(ErrorCode.D1000);
        // Any status other than ENABLE is refused with D1017, even when the credentials are right.
        if (user.Status != CommonStatus.ENABLE) throw Oops.Oh(ErrorCode.D1017);

        user.LastLoginIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
        // These fields are set on the loaded entity, but this method itself calls no save.
        user.LastLoginTime = DateTime.Now;
        // The employee's organization id is fetched before the token is built because it becomes
        // the OrgId claim.
        return new { Token = CreateToken(user, await _sysEmpService.GetEmpOrgId(user.Id)), UserInfo = user.Adapt<LoginOutput>() };
    }

    /// <summary>
    /// 获取当前登录用户（缓存 login_{用户Id}）
    /// </summary>
    public async Task<LoginOutput> GetLoginUserAsync()
    {
        // UserId is 0 when the request has no usable claim, which gives the key login_0.
        var key = "login_" + CurrentUserInfo.UserId;
        var output = RedisHelper.Get<LoginOutput>(key);
        if (output != null) return output;
        // Loads without change tracking and regardless of tenant or soft delete, so a user from
        // any tenant is found.
        var user = await _sysUserRep.DetachedEntities.IgnoreQueryFilters().FirstOrDefaultAsync(u => u.Id == CurrentUserInfo.UserId);
        if (user == null) throw Oops.Oh(ErrorCode.D1004);
        output = user.Adapt<LoginOutput>();
        // Cached for 3600 seconds; later changes to the user are not seen here until the entry
        // expires or is cleared.
        RedisHelper.Set(key, output, 3600);
        return output;
    }

    /// <summary>
    /// 退出：清除用户的登录缓存
    /// </summary>
    public Task LogoutAsync()
    {
        RedisClientHelper.ClearRedis(CurrentUserInfo.UserId.ToString(), "login");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds an HS256-signed JWT whose claim names are CurrentUserInfo's constants, so each value
    /// written here is exactly what the matching property reads back.
    /// </summary>
    private static string CreateToken(SysUser user, long orgId)
    {
        var settings = App.Configuration.GetSection("JWTSettings");
        // All values are strings: a null TenantId becomes "0", and a null Name falls back to the
        // account. IsSuperAdmin is bool.ToString(), which CurrentUserInfo compares with
        // bool.TrueString. UserType is the numeric AdminType, so SysAdmin gives "2". No CkId claim
        // is written.
        var claims = new Dictionary<string, object>
        {
            [CurrentUserInfo.ClaimUserId] = user.Id.ToString(),
            [CurrentUserInfo.ClaimTenantId] = (user.TenantId ?? 0).ToString(),
            [CurrentUserInfo.ClaimAccount] = user.Account,
            [CurrentUserInfo.ClaimName] = user.Name ?? user.Account,
            [CurrentUserInfo.ClaimSuperAdmin] = (user.AdminType == AdminType.SuperAdmin).ToString(),
            [CurrentUserInfo.ClaimUserType] = ((int)user.AdminType).ToString(),
            [CurrentUserInfo.ClaimOrgId] = orgId.ToString(),
            [CurrentUserInfo.ClaimTimezone] = user.Timezone ?? "",
        };
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings["IssuerSigningKey"]));
        // Expiry is JWTSettings:ExpiredTime minutes from now in UTC, and 1440 minutes (one day)
        // when the setting is absent.
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Claims = claims,
            Issuer = settings["ValidIssuer"],
            Audience = settings["ValidAudience"],
            Expires = DateTime.UtcNow.AddMinutes(settings.GetValue("ExpiredTime", 1440)),
            SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256),
        });
    }
}
