// Stand-in for the Furion framework (not served by any registry): registers the database access.
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.DatabaseAccessor
{
    public static class DatabaseAccessorServiceCollectionExtensions
    {
        /// <summary>
        /// Registers <typeparamref name="TDbContext"/> as the one scoped DbContext of every locator,
        /// the repositories, and the unit of work that saves at the end of each request.
        /// </summary>
        public static IServiceCollection AddDatabaseAccessor<TDbContext>(this IServiceCollection services, Action<DbContextOptionsBuilder> options)
            where TDbContext : DbContext
        {
            services.AddDbContext<TDbContext>(options);
            services.AddScoped<DbContext>(sp =>
            {
                App.CurrentScope.Value = sp;
                return sp.GetRequiredService<TDbContext>();
            });
            services.AddScoped(typeof(IRepository<>), typeof(EFCoreRepository<>));
            services.AddScoped(typeof(IRepository<,>), typeof(EFCoreRepository<,>));
            services.Configure<MvcOptions>(o => o.Filters.Add<UnitOfWorkFilter>());
            return services;
        }
    }
}
