/*
 * Repository extension that drops everything tracked by the repository's context and then returns
 * the repository, so calls can be chained.
 */
using Furion.DatabaseAccessor;

namespace Norlavo.SYS.Core.Util;

/// <summary>
/// 仓储扩展
/// </summary>
public static class ChangeTrackerClearExtensions
{
    /// <summary>
    /// 清除上下文中跟踪的实体，返回同一个仓储以便连续调用
    /// </summary>
    public static IRepository<TEntity, TDbContextLocator> ChangeTrackerClear<TEntity, TDbContextLocator>(this IRepository<TEntity, TDbContextLocator> repository)
        where TEntity : class, IPrivateEntity, new()
        where TDbContextLocator : class, IDbContextLocator
    {
        // This clears every tracked entry in the context, not only those of TEntity. Any pending
        // unsaved changes are detached and will not be saved.
        repository.Context.ChangeTracker.Clear();
        return repository;
    }
}
