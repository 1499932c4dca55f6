// Stand-in for the Furion framework (not served by any registry): the repository of a locator that
// hands out entity repositories.
using Microsoft.EntityFrameworkCore;

namespace Furion.DatabaseAccessor
{
    public interface IDbRepository<TDbContextLocator> where TDbContextLocator : class, IDbContextLocator
    {
        IRepository<TEntity, TDbContextLocator> Change<TEntity>() where TEntity : class, IPrivateEntity, new();
    }

    internal sealed class DbRepository<TDbContextLocator> : IDbRepository<TDbContextLocator> where TDbContextLocator : class, IDbContextLocator
    {
        private readonly DbContext _context;

        public DbRepository(DbContext context) => _context = context;

        public IRepository<TEntity, TDbContextLocator> Change<TEntity>() where TEntity : class, IPrivateEntity, new()
            => new EFCoreRepository<TEntity, TDbContextLocator>(_context);
    }

    public static class DbContextExtensions
    {
        /// <summary>Deletes the matching rows at once.</summary>
        public static int DeleteRange<TEntity>(this DbContext context, System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate) where TEntity : class
            => context.Set<TEntity>().Where(predicate).ExecuteDelete();
    }
}
