/*
 * Two Redis helpers: one resolves the registered RedisClient from dependency injection, the other
 * deletes the cached entries of one category by scanning keys through RedisHelper.
 */
using Microsoft.Extensions.DependencyInjection;
using Norlavo.SYS.Core.Redis;

namespace Norlavo.SYS.Core.Util;

/// <summary>
/// Redis 工具：缓存键的格式为 {类别}_{键}，按租户的缓存为 {类别}_{租户Id}_{键}
/// </summary>
public static class RedisClientHelper
{
    /// <summary>
    /// 从服务中取 Redis 客户端
    /// </summary>
    public static RedisClient GetRequiredClient(this IServiceProvider serviceProvider) => serviceProvider.GetRequiredService<RedisClient>();

    /// <summary>
    /// 清除一个类别的缓存：key 为空时清除该类别的全部键，否则清除 {category}_{key} 与各租户的 {category}_*_{key}
    /// </summary>
    public static void ClearRedis(string key, string category)
    {
        var prefix = RedisHelper.Prefix ?? string.Empty;
        var pattern = string.IsNullOrEmpty(key) ? $"{category}_*" : $"{category}_*_{key}";
        // The matched names have the global prefix cut off, so this list holds the same unprefixed
        // form as the key added below.
        var keys = RedisHelper.Keys(prefix + pattern).Select(k => k.Substring(prefix.Length)).ToList();
        // The plain key never matches the {category}_*_{key} pattern, so it is added by hand. For
        // example, category menu with key 5 deletes menu_5 and menu_12_5.
        if (!string.IsNullOrEmpty(key)) keys.Add($"{category}_{key}");
        if (keys.Count > 0) RedisHelper.Del(keys.ToArray());
    }
}
