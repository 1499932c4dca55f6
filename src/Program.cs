/*
 * Starts the web host. It fills the Furion App statics and registers transient services, Mapster,
 * caches, MySQL through EF Core, a separate log store, Redis, local object storage and JWT, with
 * controllers behind a global login requirement. After the build, it creates and seeds the
 * database and initializes the authorization-code ledger in a service scope, then adds the auth
 * middleware and runs.
 */
using FreeSql;
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Mapster;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using NLogUtilityTool;
using OnceMi.AspNetCore.OSS;
using Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Redis;
using System.Text;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;
// Set before any service is registered, so code that reads App.Configuration, such as
// SqlLog.Write, sees these settings.
App.Configuration = configuration;
App.WebHostEnvironment = builder.Environment;

// 依赖注入：ITransient 类，Mapster 映射配置，缓存，HttpContext
builder.Services.AddTransientServices(typeof(Program).Assembly);
// Scan registers Mapster mapping rules from IRegister types in this assembly into the global
// config that Adapt uses.
TypeAdapterConfig.GlobalSettings.Scan(typeof(Program).Assembly);
builder.Services.AddMemoryCache();
builder.Services.AddHttpContextAccessor();

// 数据库：一个 DbContext 服务所有定位器
var connection = configuration.GetConnectionString("DefaultConnection");
// Throws if DbSet:ServerVersion is missing or is not a version string that Pomelo can parse, which
// stops start-up.
var serverVersion = ServerVersion.Parse(configuration["DbSet:ServerVersion"]);
builder.Services.AddDatabaseAccessor<DefaultDbContext>(o => o.UseMySql(connection, serverVersion));

// 日志库：同一数据库中的日志表，每次读写用自己的 DbContext
var logDbOptions = new DbContextOptionsBuilder<DefaultDbContext>().UseMySql(connection, serverVersion).Options;
var logStore = new DbContextFreeSql(() => new DefaultDbContext(logDbOptions));
builder.Services.AddSingleton<IFreeSql>(logStore);
// The same instance serves both dependency injection and the static LogHelper.Store.
LogHelper.Store = logStore;

// Redis
RedisHelper.Initialization(new CSRedis.CSRedisClient($"{configuration["Cache:RedisConnectionString"]},prefix={configuration["Cache:InstanceName"]}"));
builder.Services.AddSingleton<RedisClient>();

// 对象存储：本机目录（stubs/OnceMi）
builder.Services.AddSingleton<IOSSServiceFactory>(new OSSServiceFactory(Path.Combine(builder.Environment.ContentRootPath, configuration["OSS:Folder"])));

// JWT：除 [AllowAnonymous] 外都要登录
var jwt = configuration.GetSection("JWTSettings");
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    // Keeps claim types as they are named in the token (for example sub) instead of mapping them
    // to the long ClaimTypes URIs.
    o.MapInboundClaims = false;
    o.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = jwt["ValidIssuer"],
        ValidAudience = jwt["ValidAudience"],
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["IssuerSigningKey"])),
    };
});

// 动态 API 控制器，Newtonsoft JSON，错误结果
builder.Services.AddControllers(o =>
    {
        o.Filters.Add(new AuthorizeFilter(new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build()));
        o.Filters.Add<XnRestfulResultFilter>();
    })
    .AddDynamicApiControllers()
    .AddNewtonsoftJson(o =>
    {
        o.SerializerSettings.DateFormatString = "yyyy-MM-dd HH:mm:ss";
        // Object cycles, such as navigation properties that point back, are cut off instead of
        // making serialization throw.
        o.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
    });

var app = builder.Build();
// Set right after Build, so App.GetServiceProvider can fall back to the root services outside a
// request.
App.RootServices = app.Services;

// DbContext is scoped, so it and the ledger service are resolved from a scope that is disposed
// before serving starts; seeding runs first.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<DefaultDbContext>().CreateDatabaseAndSeed();
    // 授权码账本：写入创世区块（已有时只校验）
    await scope.ServiceProvider.GetRequiredService<DistributedLedgerService>().InitializeAsync();
}

// Authentication must come before authorization so that HttpContext.User is filled from the JWT
// when the global AuthorizeFilter checks it.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program
{
}
