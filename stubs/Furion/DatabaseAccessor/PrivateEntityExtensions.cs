// Stand-in for the Furion framework (not served by any registry): write calls made on an entity
// itself, on the current request's DbContext.
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Furion.DatabaseAccessor
{
    public static class PrivateEntityExtensions
    {
        private static EFCoreRepository<TEntity> Repository<TEntity>() where TEntity : class, IPrivateEntity, new()
            => new(Db.GetDbContext());

        /// <summary>
        /// The flag is passed to the repository's insert, which in this stub does not use it, so
        /// null properties are inserted too, unlike Furion with the flag set.
        /// </summary>
        public static Task<EntityEntry<TEntity>> InsertAsync<TEntity>(this TEntity entity, bool? ignoreNullValues = null)
            where TEntity : class, IPrivateEntity, new()
            => Repository<TEntity>().InsertAsync(entity, ignoreNullValues);

        public static Task<EntityEntry<TEntity>> InsertNowAsync<TEntity>(this TEntity entity, bool? ignoreNullValues = null)
            where TEntity : class, IPrivateEntity, new()
            => Repository<TEntity>().InsertNowAsync(entity, ignoreNullValues);

        public static Task<EntityEntry<TEntity>> DeleteAsync<TEntity>(this TEntity entity)
            where TEntity : class, IPrivateEntity, new()
            => Repository<TEntity>().DeleteAsync(entity);

        /// <summary>Writes every property but the named ones.</summary>
        public static Task<EntityEntry<TEntity>> UpdateExcludeAsync<TEntity>(this TEntity entity, string[] propertyNames, bool? ignoreNullValues = null)
            where TEntity : class, IPrivateEntity, new()
            => Repository<TEntity>().UpdateExcludeAsync(entity, propertyNames, ignoreNullValues);

        /// <summary>Writes the named properties only.</summary>
        public static Task<EntityEntry<TEntity>> UpdateIncludeAsync<TEntity>(this TEntity entity, string[] propertyNames, bool? ignoreNullValues = null)
            where TEntity : class, IPrivateEntity, new()
            => Repository<TEntity>().UpdateIncludeAsync(entity, propertyNames, ignoreNullValues);
    }
}
