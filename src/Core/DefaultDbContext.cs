/*
 * Sets up one EF Core context whose model is built by reflection from this assembly's
 * private-entity and audit-log types plus the log library's types. Soft-delete and tenant query
 * filters are generated for each type. Both SaveChanges overloads run Stamp first, which fills
 * creation details and tenant on added rows and update details on modified rows. It also keeps the
 * creation and tenant columns out of updates. CreateDatabaseAndSeed creates the database and any
 * missing tables, then inserts missing seed rows. The filters and Stamp both read CurrentUserInfo,
 * so results depend on the current request's claims.
 */
using System.Linq.Expressions;
using System.Reflection;
using Furion.DatabaseAccessor;
using Furion.DataEncryption;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;
using NLogUtilityTool.Dto;
using Norlavo.SYS.Core.Entity.Log;

namespace Norlavo.SYS.Core;

/// <summary>
/// 唯一的数据库上下文：模型含程序的全部实体与日志库的表，服务所有定位器（Master、MultiTenant、Saas、Custom）。
/// 查询过滤：IsDeleted 为 true 的行隐藏；登录用户只见本租户的行。
/// 加入时 Id 为 0 则生成；保存时写入创建/更新的时间和用户；新行的 TenantId 取当前用户的租户，更新不改 TenantId 与创建信息。
/// </summary>
public class DefaultDbContext : DbContext
{
    public DefaultDbContext(DbContextOptions<DefaultDbContext> options) : base(options)
    {
    }

    /// <summary>当前用户的租户，未登录时为 0（不按租户过滤）</summary>
    public long CurrentTenantId => CurrentUserInfo.TenantId;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // New entities need no DbSet: a concrete class that implements IPrivateEntity or sits in
        // one of these namespaces joins the model.
        var entityTypes = typeof(DefaultDbContext).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && (typeof(IPrivateEntity).IsAssignableFrom(t) || t.Namespace == typeof(AuditLog).Namespace))
            .Concat(typeof(ApiLog).Assembly.GetTypes().Where(t => t.IsClass && t.Namespace == typeof(ApiLog).Namespace));
        foreach (var type in entityTypes)
        {
            var builder = modelBuilder.Entity(type);
            // The generator fills only an Id still at 0 on add, so explicit Ids such as the seeded
            // menus are kept.
            if (typeof(EntityBase).IsAssignableFrom(type))
                builder.Property(nameof(EntityBase.Id)).ValueGeneratedOnAdd().HasValueGenerator<YitIdValueGenerator>();
            var filter = QueryFilter(type);
            if (filter != null) builder.HasQueryFilter(filter);
        }
        // The employee row shares the user's key: SysEmp.Id is the foreign key to SysUser, which
        // makes a one-to-one link.
        modelBuilder.Entity<SysUser>().HasOne(u => u.SysEmp).WithOne().HasForeignKey<SysEmp>(e => e.Id);
        // 查询中的 long.Parse(文本) 译为 CAST(文本 AS SIGNED)
        modelBuilder.HasDbFunction(typeof(long).GetMethod(nameof(long.Parse), new[] { typeof(string) })!)
            .HasTranslation(args => new SqlUnaryExpression(ExpressionType.Convert, args[0], typeof(long), null));
    }

    /// <summary>
    /// Builds e =&gt; !e.IsDeleted for EntityBase, CurrentTenantId == 0 || e.TenantId ==
    /// CurrentTenantId for EntityTenant, ANDs them when both apply, and returns null for any other
    /// type.
    /// </summary>
    private LambdaExpression QueryFilter(Type type)
    {
        var e = Expression.Parameter(type, "e");
        Expression body = null;
        if (typeof(EntityBase).IsAssignableFrom(type))
            body = Expression.Not(Expression.Property(e, nameof(EntityBase.IsDeleted)));
        if (typeof(EntityTenant).IsAssignableFrom(type))
        {
            // Referring to the context's property rather than a captured value makes EF Core read
            // CurrentTenantId for each query, even though the model is built once and shared.
            var tenant = Expression.Property(Expression.Constant(this), nameof(CurrentTenantId));
            // TenantId is nullable, so the tenant is converted to long?; rows with a null TenantId
            // are visible only when the current tenant is 0.
            var tenantFilter = Expression.OrElse(
                Expression.Equal(tenant, Expression.Constant(0L)),
                Expression.Equal(Expression.Property(e, nameof(EntityTenant.TenantId)), Expression.Convert(tenant, typeof(long?))));
            body = body == null ? tenantFilter : Expression.AndAlso(body, tenantFilter);
        }
        return body == null ? null : Expression.Lambda(body, e);
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        // Stamping before base.SaveChanges covers every save, sync or async, since the
        // parameterless overloads route here.
        Stamp();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        Stamp();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    private void Stamp()
    {
        // Read once per save; with nobody logged in these are 0, null and 0, so only the
        // timestamps get set.
        var userId = CurrentUserInfo.UserId;
        var userName = CurrentUserInfo.Name;
        var tenantId = CurrentUserInfo.TenantId;
        foreach (var entry in ChangeTracker.Entries<EntityBase>())
        {
            var entity = entry.Entity;
            if (entry.State == EntityState.Added)
            {
                // Values a caller has already set are kept; times use the server's local clock,
                // not UTC.
                entity.CreatedTime ??= DateTime.Now;
                if (userId != 0 && entity.CreatedUserId == null)
                {
                    entity.CreatedUserId = userId;
                    entity.CreatedUserName = userName;
                }
                // A non-zero TenantId set by the caller, as the seed rows do, is kept; null or 0
                // takes the current tenant, and stays as is when nobody is logged in.
                if (entity is EntityTenant tenantEntity && (tenantEntity.TenantId ?? 0) == 0 && tenantId != 0)
                    tenantEntity.TenantId = tenantId;
            }
            else if (entry.State == EntityState.Modified)
            {
                entity.UpdatedTime = DateTime.Now;
                // With no logged-in user the previous updater is kept rather than cleared.
                entity.UpdatedUserId = userId == 0 ? entity.UpdatedUserId : userId;
                entity.UpdatedUserName = userId == 0 ? entity.UpdatedUserName : userName;
                // Leaving these out of the UPDATE stops an entity attached with empty creation
                // fields from overwriting the stored ones; the values in memory are not reset.
                entry.Property(nameof(EntityBase.CreatedTime)).IsModified = false;
                entry.Property(nameof(EntityBase.CreatedUserId)).IsModified = false;
                entry.Property(nameof(EntityBase.CreatedUserName)).IsModified = false;
                // A TenantId changed on a modified entity is therefore not saved.
                if (entity is EntityTenant)
                    entry.Property(nameof(EntityTenant.TenantId)).IsModified = false;
            }
        }
    }

    /// <summary>
    /// 启动时：数据库和缺少的表不存在则创建（及日志 SQL 用的 toDateTime64 函数），再写入种子数据（超级管理员 superadmin / 123456、
    /// 一个公共库租户、自定义表单与出入库单据的上级菜单、文件服务器参数、“软件版本”表单）
    /// </summary>
    public void CreateDatabaseAndSeed()
    {
        var creator = Database.GetService<IRelationalDatabaseCreator>();
        if (!creator.Exists()) creator.Create();
        // The full create script is split at each ';' that ends a line, and each non-empty
        // statement runs on its own.
        foreach (var statement in Database.GenerateCreateScript().Split(";" + Environment.NewLine).Select(s => s.Trim()).Where(s => s.Length > 0))
        {
            // Rewriting to IF NOT EXISTS lets the script rerun on every start: existing tables and
            // indexes are skipped, and columns added to an existing table are not applied.
            var sql = statement.Replace("CREATE TABLE ", "CREATE TABLE IF NOT EXISTS ")
                .Replace("CREATE INDEX ", "CREATE INDEX IF NOT EXISTS ")
                .Replace("CREATE UNIQUE INDEX ", "CREATE UNIQUE INDEX IF NOT EXISTS ");
            // ExecuteSqlRaw treats braces as format placeholders, so they are doubled to pass
            // through literally.
            Database.ExecuteSqlRaw(sql.Replace("{", "{{").Replace("}", "}}"));
        }
        // 日志库的 SQL 按 ClickHouse 写有 toDateTime64('…', 3)
        Database.ExecuteSqlRaw("CREATE FUNCTION IF NOT EXISTS toDateTime64(value VARCHAR(64), scale INT) RETURNS DATETIME(3) DETERMINISTIC RETURN CAST(value AS DATETIME(3))");

        // Filters are ignored, so a soft-deleted public tenant is reused too; when several exist,
        // the one with the lowest Id is taken.
        var tenant = Set<SysTenant>().IgnoreQueryFilters().OrderBy(t => t.Id).FirstOrDefault(t => t.TenantType == TenantTypeEnum.Public);
        if (tenant == null)
        {
            tenant = new SysTenant { Name = "默认租户", Code = "default", ShortCode = "default", TenantType = TenantTypeEnum.Public, AdminName = "superadmin" };
            Add(tenant);
            SaveChanges();
        }
        // Matched by account alone across all tenants and deleted rows, so seeding never resets an
        // existing superadmin.
        if (!Set<SysUser>().IgnoreQueryFilters().Any(u => u.Account == "superadmin"))
        {
            Add(new SysUser
            {
                Account = "superadmin",
                Password = MD5Encryption.Encrypt("123456"),
                Name = "superadmin",
                NickName = "超级管理员",
                AdminType = AdminType.SuperAdmin,
                TenantId = tenant.Id,
                CreatedUserName = "superadmin",
            });
            SaveChanges();
        }
        // 自定义表单与出入库单据类型的菜单挂在这些上级菜单下
        foreach (var (id, name) in new[] { (375592452259909L, "自定义单据"), (477519707680837L, "自定义基础资料"), (392892557893957L, "入库管理"), (380888642199877L, "出库管理") })
        {
            // Fixed Ids keep these parent menus the same in every database; each is added only
            // when its Id is missing.
            if (!Set<SysMenu>().IgnoreQueryFilters().Any(m => m.Id == id))
                Add(new SysMenu { Id = id, Pids = "[0],", Name = name, Type = MenuType.Dir, Visible = "Y", Status = CommonStatus.ENABLE, TenantId = tenant.Id });
        }
        // 文件服务器参数（本机）
        foreach (var (code, value) in new[] { ("BucketName", "norlavo"), ("Endpoint", "127.0.0.1:9000"), ("AccessKey", "norlavo"), ("SecretKey", "norlavo-secret"), ("FilePath", "http://127.0.0.1:9000/") })
        {
            // Checked by group and code, so settings already present, including edited ones, are
            // left untouched.
            if (!Set<SysConfig>().IgnoreQueryFilters().Any(c => c.GroupCode == "MINIO_CONFIG" && c.Code == code))
                Add(new SysConfig { Name = code, Code = code, Value = value, GroupCode = "MINIO_CONFIG", SysFlag = "Y", TenantId = tenant.Id });
        }
        // “软件版本”动态表单：写入 sys_project_soft
        if (!Set<SysCodeGen>().IgnoreQueryFilters().Any(g => g.Id == SysProjectSoftFormId))
        {
            // The form and its menu share SysProjectSoftFormId, and the form targets
            // sys_project_soft through the Master locator.
            Add(new SysCodeGen
            {
                Id = SysProjectSoftFormId, MenuId = SysProjectSoftFormId, TableName = "sys_project_soft", DetailTableName = "", DetailKey = "",
                DatabaseName = "MasterDbContextLocator", BusName = "软件版本", TablePrefix = "DynamicTable", TenantId = tenant.Id,
                IsOpenAdd = true, IsOpenEdit = true, IsOpenDelete = true,
            });
            // Columns get Sort 1 to 5 in listed order; they are only added with a new form, so an
            // existing form never gets missing columns back.
            var sort = 0;
            foreach (var (column, comment, effect, netType, required) in new[] { ("appKey", "软件标识", "input", "string", "Y"), ("appName", "软件名称", "input", "string", "N"), ("version", "版本号", "input", "string", "Y"), ("type", "软件类型", "integer", "int", "Y"), ("remark", "备注", "input", "string", "N") })
                Add(new SysCodeGenConfig
                {
                    CodeGenId = SysProjectSoftFormId, ColumnName = column, ColumnComment = comment, EffectType = effect, NetType = netType, WhetherRequired = required,
                    WhetherDisplayArea = "M01", WhetherExtendField = "N", WhetherAddTable = "Y", WhetherUpdateTable = "Y", WhetherTable = "Y", QueryWhether = "Y", Sort = ++sort,
                });
        }
        // Saves the menus, settings and form in one go; the tenant and admin rows were already
        // saved above.
        SaveChanges();
    }

    /// <summary>“软件版本”动态表单（代码生成器与菜单）的 Id</summary>
    public const long SysProjectSoftFormId = 900000000000001;
}
