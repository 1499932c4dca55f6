// Stand-in for the Furion framework (not served by any registry): the App static of its callers.
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Furion;

/// <summary>
/// The program's settings, host environment and services; the start fills them in.
/// </summary>
public static class App
{
    public static IConfiguration Configuration { get; set; }

    public static IWebHostEnvironment WebHostEnvironment { get; set; }

    public static IServiceProvider RootServices { get; set; }

    /// <summary>The scope whose DbContext was last made in this async flow (set by the database access).</summary>
    internal static readonly AsyncLocal<IServiceProvider> CurrentScope = new();

    /// <summary>
    /// The current request's services; outside a request, the scope this flow works in, else the root services.
    /// </summary>
    public static IServiceProvider GetServiceProvider()
        => RootServices?.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? CurrentScope.Value ?? RootServices;
}
