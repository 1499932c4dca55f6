using Microsoft.Extensions.DependencyInjection;
using Norlavo.SYS.Core.Redis;

namespace Norlavo.SYS.Core.Util;

/// <summary>
/// Redis 工具：缓存键的格式为 {类别}_{键}
/// </summary>
public static class RedisClientHelper
{
    /// <summary>
    /// 从服务中取 Redis 客户端
    /// </summary>
    public static RedisClient GetRequiredClient(this IServiceProvider serviceProvider) => serviceProvider.GetRequiredService<RedisClient>();

    /// <summary>
    /// 清除一个类别的缓存：key 为空时清除该类别的全部键，否则清除 {category}_{key}
    /// </summary>
    public static void ClearRedis(string key, string category)
    {
        if (!string.IsNullOrEmpty(key))
        {
            RedisHelper.Del($"{category}_{key}");
            return;
        }
        var prefix = RedisHelper.Prefix ?? string.Empty;
        var keys = RedisHelper.Keys($"{prefix}{category}_*").Select(k => k.Substring(prefix.Length)).ToArray();
        if (keys.Length > 0) RedisHelper.Del(keys);
    }
}
