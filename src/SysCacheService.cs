/*
 * Reads, writes and removes per-user cache entries through the static RedisHelper; each key is a
 * fixed prefix plus the user id, so user 42 gives datascope_42.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 系统缓存服务（Redis）
/// </summary>
public class SysCacheService : ISysCacheService, ITransient
{
    /// <summary>删除用户的权限缓存</summary>
    public Task RemovePermission(long userId) => RedisHelper.DelAsync("permission_" + userId);

    public Task RemoveAsync(string key) => RedisHelper.DelAsync(key);

    /// <summary>用户的数据范围（机构Id），没有缓存时为 null</summary>
    public Task<List<long>> GetDataScope(long userId) => RedisHelper.GetAsync<List<long>>("datascope_" + userId);

    public Task SetDataScope(long userId, List<long> dataScopes) => RedisHelper.SetAsync("datascope_" + userId, dataScopes);
}
