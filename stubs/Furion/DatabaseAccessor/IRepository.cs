// Stand-in for the Furion framework (not served by any registry): the repository interface, with the
// members its callers use.
using System.Data;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Furion.DatabaseAccessor
{
    /// <summary>Repository on the main database.</summary>
    public interface IRepository<TEntity> : IRepository<TEntity, MasterDbContextLocator>
        where TEntity : class, IPrivateEntity, new()
    {
    }

    /// <summary>
    /// Repository of one entity on the database a locator names. Calls named *Now save at once;
    /// the others are saved when the request ends.
    /// </summary>
    public interface IRepository<TEntity, TDbContextLocator>
        where TEntity : class, IPrivateEntity, new()
        where TDbContextLocator : class, IDbContextLocator
    {
        DbContext Context { get; }

        DbSet<TEntity> Entities { get; }

        /// <summary>Not tracked.</summary>
        IQueryable<TEntity> DetachedEntities { get; }

        IQueryable<TEntity> AsQueryable(bool tracking = true);

        IQueryable<TEntity> Where(Expression<Func<TEntity, bool>> predicate, bool? tracking = null, bool ignoreQueryFilters = false);

        IQueryable<TEntity> Where(bool condition, Expression<Func<TEntity, bool>> predicate, bool? tracking = null, bool ignoreQueryFilters = false);

        TEntity FirstOrDefault(Expression<Func<TEntity, bool>> predicate, bool? tracking = null);

        Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, bool? tracking = null);

        Task<TEntity> SingleOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, bool? tracking = null);

        Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate, bool? tracking = null, bool ignoreQueryFilters = false);

        EntityEntry<TEntity> Entry(TEntity entity);

        Task<EntityEntry<TEntity>> InsertAsync(TEntity entity, bool? ignoreNullValues = null);

        Task InsertAsync(IEnumerable<TEntity> entities);

        Task<EntityEntry<TEntity>> InsertNowAsync(TEntity entity, bool? ignoreNullValues = null);

        Task<int> InsertNowAsync(IEnumerable<TEntity> entities);

        /// <summary>With <paramref name="ignoreNullValues"/>, only the non-null properties are written.</summary>
        Task<EntityEntry<TEntity>> UpdateAsync(TEntity entity, bool? ignoreNullValues = null);

        Task<EntityEntry<TEntity>> UpdateNowAsync(TEntity entity, bool? ignoreNullValues = null);

        Task<int> UpdateNowAsync(IEnumerable<TEntity> entities);

        int UpdateNow(IEnumerable<TEntity> entities);

        Task<EntityEntry<TEntity>> UpdateIncludeAsync(TEntity entity, string[] propertyNames, bool? ignoreNullValues = null);

        Task<EntityEntry<TEntity>> UpdateExcludeAsync(TEntity entity, string[] propertyNames, bool? ignoreNullValues = null);

        Task<EntityEntry<TEntity>> UpdateIncludeNowAsync(TEntity entity, string[] propertyNames, bool? ignoreNullValues = null);

        Task<EntityEntry<TEntity>> DeleteAsync(TEntity entity);

        Task DeleteAsync(IEnumerable<TEntity> entities);

        Task<EntityEntry<TEntity>> DeleteNowAsync(TEntity entity);

        Task<int> DeleteNowAsync(IEnumerable<TEntity> entities);

        DataTable SqlQuery(string sql, params object[] parameters);

        Task<List<T>> SqlQueryAsync<T>(string sql, params object[] parameters);

        int SqlNonQuery(string sql, params object[] parameters);

        Task<int> SqlNonQueryAsync(string sql, params object[] parameters);
    }
}
