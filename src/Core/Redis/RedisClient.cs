namespace Norlavo.SYS.Core.Redis;

/// <summary>
/// Redis 客户端：包装启动时初始化的 RedisHelper（CSRedisCore），键带 Cache:InstanceName 前缀
/// </summary>
public class RedisClient
{
    /// <summary>带过期秒数写入；exists 为 Nx 时仅当键不存在才写（用作锁）</summary>
    public Task<bool> SetAsync(string key, string value, int expireSeconds, RedisExistence exists)
        => RedisHelper.SetAsync(key, value, expireSeconds, exists == RedisExistence.Nx ? CSRedis.RedisExistence.Nx : CSRedis.RedisExistence.Xx);

    public Task<string> GetAsync(string key) => RedisHelper.GetAsync(key);

    public Task<bool> ExpireAsync(string key, int seconds) => RedisHelper.ExpireAsync(key, seconds);

    /// <summary>键的值等于 value 时才删除（原子操作，释放自己持有的锁）</summary>
    public Task DelIfEqualAsync(string key, string value)
        => RedisHelper.EvalAsync("if redis.call('get', KEYS[1]) == ARGV[1] then return redis.call('del', KEYS[1]) else return 0 end", key, value);
}
