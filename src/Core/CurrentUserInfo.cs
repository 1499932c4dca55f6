/*
 * Reads the current request's user from HttpContext claims, using the claim names AuthService
 * writes into the JWT. Each property re-reads the claims on every access, and nothing is cached. A
 * missing or unparsable number comes back as 0 and a missing string as null, so code outside a
 * request sees user 0 and tenant 0. DefaultDbContext treats tenant 0 as no tenant filter.
 */
using System.Security.Claims;
using Furion;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Norlavo.SYS.Core;

/// <summary>
/// 当前请求的登录用户：读取 JWT 中的声明，登录时由 AuthService 写入
/// </summary>
public static class CurrentUserInfo
{
    public const string ClaimUserId = "UserId";
    public const string ClaimTenantId = "TenantId";
    public const string ClaimAccount = "Account";
    public const string ClaimName = "Name";
    public const string ClaimSuperAdmin = "IsSuperAdmin";
    public const string ClaimUserType = "UserType";
    public const string ClaimOrgId = "OrgId";
    public const string ClaimCkId = "CkId";
    public const string ClaimTimezone = "Timezone";

    /// <summary>
    /// Resolved through the root services on every access; outside an HTTP request HttpContext is
    /// null, so every claim reads as missing.
    /// </summary>
    private static ClaimsPrincipal User => App.RootServices?.GetService<IHttpContextAccessor>()?.HttpContext?.User;

    private static string Claim(string type) => User?.FindFirst(type)?.Value;

    /// <summary>
    /// A UserId claim of "12345" gives 12345; an absent or non-numeric claim gives 0.
    /// </summary>
    private static long LongClaim(string type) => long.TryParse(Claim(type), out var value) ? value : 0;

    /// <summary>用户Id，未登录时为 0</summary>
    public static long UserId => LongClaim(ClaimUserId);

    /// <summary>租户Id，未登录时为 0</summary>
    public static long TenantId => LongClaim(ClaimTenantId);

    public static string Account => Claim(ClaimAccount);

    public static string Name => Claim(ClaimName);

    /// <summary>
    /// Only the exact text "True", as bool.ToString writes it, counts; lower-case "true" reads as
    /// false.
    /// </summary>
    public static bool IsSuperAdmin => Claim(ClaimSuperAdmin) == bool.TrueString;

    /// <summary>账号类型（AdminType 的值）</summary>
    public static int UserType => (int)LongClaim(ClaimUserType);

    /// <summary>所属机构Id</summary>
    public static long OrgId => LongClaim(ClaimOrgId);

    /// <summary>当前仓库Id</summary>
    public static long CkId => LongClaim(ClaimCkId);

    /// <summary>时区</summary>
    public static string Timezone => Claim(ClaimTimezone);

    /// <summary>临时值（进程内共享）</summary>
    public static string TempValue { get; set; }

    /// <summary>
    /// 设置上下文：当前请求的租户改为 tenantId，其余声明不变
    /// </summary>
    public static void SetAppHttpContext(long tenantId)
    {
        // Throws outside a request, because HttpContext is then null when its User is read.
        var context = App.RootServices.GetRequiredService<IHttpContextAccessor>().HttpContext;
        // Keeps every other claim and replaces all TenantId claims with one new value, so later
        // TenantId reads in this request see tenantId, including DefaultDbContext's tenant filter
        // and Stamp.
        var claims = context.User.Claims.Where(c => c.Type != ClaimTenantId).Append(new Claim(ClaimTenantId, tenantId.ToString()));
        // Carrying over the authentication type keeps the new identity authenticated; the change
        // lasts for this request only and does not alter the issued token.
        context.User = new ClaimsPrincipal(new ClaimsIdentity(claims, context.User.Identity?.AuthenticationType));
    }
}
