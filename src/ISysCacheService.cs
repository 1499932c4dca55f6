/*
 * Cache contract for per-user permissions and data scopes, plus removal of any single key.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 系统缓存服务（Redis）：数据范围 datascope_{用户Id}，权限 permission_{用户Id}
/// </summary>
public interface ISysCacheService
{
    Task RemovePermission(long userId);

    Task RemoveAsync(string key);

    Task<List<long>> GetDataScope(long userId);

    Task SetDataScope(long userId, List<long> dataScopes);
}
