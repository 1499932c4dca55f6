// Stand-in for the Furion framework (not served by any registry): the repository over the request's
// DbContext. Every locator is served by the one DbContext the start registers.
using System.Data;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Furion.DatabaseAccessor
{
    public class EFCoreRepository<TEntity> : EFCoreRepository<TEntity, MasterDbContextLocator>, IRepository<TEntity>
        where TEntity : class, IPrivateEntity, new()
    {
        public EFCoreRepository(DbContext context) : base(context) { }
    }

    public class EFCoreRepository<TEntity, TDbContextLocator> : IRepository<TEntity, TDbContextLocator>
        where TEntity : class, IPrivateEntity, new()
        where TDbContextLocator : class, IDbContextLocator
    {
        public EFCoreRepository(DbContext context) => Context = context;

        public DbContext Context { get; }

        public DbSet<TEntity> Entities => Context.Set<TEntity>();

        public IQueryable<TEntity> DetachedEntities => Entities.AsNoTracking();

        private SqlRepository Sql => new(Context);

        public IQueryable<TEntity> AsQueryable(bool tracking = true) => tracking ? Entities : DetachedEntities;

        public IQueryable<TEntity> Where(Expression<Func<TEntity, bool>> predicate, bool? tracking = null, bool ignoreQueryFilters = false)
        {
            var query = AsQueryable(tracking ?? true);
            if (ignoreQueryFilters) query = query.IgnoreQueryFilters();
            return query.Where(predicate);
        }

        public IQueryable<TEntity> Where(bool condition, Expression<Func<TEntity, bool>> predicate, bool? tracking = null, bool ignoreQueryFilters = false)
        {
            var query = AsQueryable(tracking ?? true);
            if (ignoreQueryFilters) query = query.IgnoreQueryFilters();
            return condition ? query.Where(predicate) : query;
        }

        public TEntity FirstOrDefault(Expression<Func<TEntity, bool>> predicate, bool? tracking = null)
            => AsQueryable(tracking ?? true).FirstOrDefault(predicate);

        public Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, bool? tracking = null)
            => AsQueryable(tracking ?? true).FirstOrDefaultAsync(predicate);

        public Task<TEntity> SingleOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, bool? tracking = null)
            => AsQueryable(tracking ?? true).SingleOrDefaultAsync(predicate);

        public Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate, bool? tracking = null, bool ignoreQueryFilters = false)
            => Where(predicate, tracking, ignoreQueryFilters).CountAsync();

        public EntityEntry<TEntity> Entry(TEntity entity) => Context.Entry(entity);

        /// <summary>
        /// In this stub ignoreNullValues is ignored and the entity is added with all its
        /// properties, null ones included; Furion, when the flag is set, leaves the null properties
        /// out of the insert.
        /// </summary>
        public async Task<EntityEntry<TEntity>> InsertAsync(TEntity entity, bool? ignoreNullValues = null)
            => await Entities.AddAsync(entity);

        public Task InsertAsync(IEnumerable<TEntity> entities) => Entities.AddRangeAsync(entities);

        public async Task<EntityEntry<TEntity>> InsertNowAsync(TEntity entity, bool? ignoreNullValues = null)
        {
            var entry = await InsertAsync(entity, ignoreNullValues);
            await Context.SaveChangesAsync();
            return entry;
        }

        public async Task<int> InsertNowAsync(IEnumerable<TEntity> entities)
        {
            await InsertAsync(entities);
            return await Context.SaveChangesAsync();
        }

        public Task<EntityEntry<TEntity>> UpdateAsync(TEntity entity, bool? ignoreNullValues = null)
        {
            var entry = Attach(entity, EntityState.Modified);
            if (ignoreNullValues == true)
                foreach (var property in entry.Properties.Where(p => !p.Metadata.IsPrimaryKey() && p.CurrentValue == null))
                    property.IsModified = false;
            return Task.FromResult(entry);
        }

        public async Task<EntityEntry<TEntity>> UpdateNowAsync(TEntity entity, bool? ignoreNullValues = null)
        {
            var entry = await UpdateAsync(entity, ignoreNullValues);
            await Context.SaveChangesAsync();
            return entry;
        }

        public async Task<int> UpdateNowAsync(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities) await UpdateAsync(entity);
            return await Context.SaveChangesAsync();
        }

        public int UpdateNow(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities) Attach(entity, EntityState.Modified);
            return Context.SaveChanges();
        }

        public Task<EntityEntry<TEntity>> UpdateIncludeAsync(TEntity entity, string[] propertyNames, bool? ignoreNullValues = null)
        {
            var entry = Attach(entity, EntityState.Unchanged);
            foreach (var name in propertyNames)
                if (ignoreNullValues != true || entry.Property(name).CurrentValue != null)
                    entry.Property(name).IsModified = true;
            return Task.FromResult(entry);
        }

        public async Task<EntityEntry<TEntity>> UpdateExcludeAsync(TEntity entity, string[] propertyNames, bool? ignoreNullValues = null)
        {
            var entry = await UpdateAsync(entity, ignoreNullValues);
            foreach (var name in propertyNames) entry.Property(name).IsModified = false;
            return entry;
        }

        public async Task<EntityEntry<TEntity>> UpdateIncludeNowAsync(TEntity entity, string[] propertyNames, bool? ignoreNullValues = null)
        {
            var entry = await UpdateIncludeAsync(entity, propertyNames, ignoreNullValues);
            await Context.SaveChangesAsync();
            return entry;
        }

        public Task<EntityEntry<TEntity>> DeleteAsync(TEntity entity) => Task.FromResult(Attach(entity, EntityState.Deleted));

        public Task DeleteAsync(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities.ToList()) Attach(entity, EntityState.Deleted);
            return Task.CompletedTask;
        }

        public async Task<EntityEntry<TEntity>> DeleteNowAsync(TEntity entity)
        {
            var entry = await DeleteAsync(entity);
            await Context.SaveChangesAsync();
            return entry;
        }

        public async Task<int> DeleteNowAsync(IEnumerable<TEntity> entities)
        {
            await DeleteAsync(entities);
            return await Context.SaveChangesAsync();
        }

        public DataTable SqlQuery(string sql, params object[] parameters) => Sql.SqlQuery(sql, parameters);

        public Task<List<T>> SqlQueryAsync<T>(string sql, params object[] parameters) => Sql.SqlQueryAsync<T>(sql, parameters);

        public int SqlNonQuery(string sql, params object[] parameters) => Sql.SqlNonQuery(sql, parameters);

        public Task<int> SqlNonQueryAsync(string sql, params object[] parameters) => Sql.SqlNonQueryAsync(sql, parameters);

        /// <summary>
        /// Tracks the given instance in the given state; another tracked instance with the same key is
        /// let go first, so a row read earlier in the request does not block the write.
        /// </summary>
        private EntityEntry<TEntity> Attach(TEntity entity, EntityState state)
        {
            var entry = Context.Entry(entity);
            if (entry.State == EntityState.Detached)
            {
                var key = Context.Model.FindEntityType(typeof(TEntity))!.FindPrimaryKey()!;
                var values = key.Properties.Select(p => entry.Property(p.Name).CurrentValue).ToArray();
                var other = Context.ChangeTracker.Entries<TEntity>().FirstOrDefault(e =>
                    key.Properties.Select(p => e.Property(p.Name).CurrentValue).SequenceEqual(values));
                if (other != null) other.State = EntityState.Detached;
            }
            entry.State = state;
            return entry;
        }
    }
}
