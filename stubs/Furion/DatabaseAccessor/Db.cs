// Stand-in for the Furion framework (not served by any registry): the current request's database access.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.DatabaseAccessor
{
    public static class Db
    {
        /// <summary>The request's DbContext; one DbContext serves every locator.</summary>
        public static DbContext GetDbContext() => App.GetServiceProvider().GetRequiredService<DbContext>();

        public static DbContext GetDbContext(Type dbContextLocator) => GetDbContext();

        public static DbContext GetDbContext<TDbContextLocator>() where TDbContextLocator : class, IDbContextLocator => GetDbContext();

        public static ISqlRepository GetSqlRepository() => new SqlRepository(GetDbContext());

        public static IDbRepository<TDbContextLocator> GetDbRepository<TDbContextLocator>() where TDbContextLocator : class, IDbContextLocator
            => new DbRepository<TDbContextLocator>(GetDbContext());

        public static ISqlRepository<TDbContextLocator> GetSqlRepository<TDbContextLocator>() where TDbContextLocator : class, IDbContextLocator
            => new SqlRepository<TDbContextLocator>(GetDbContext());
    }
}
