/*
 * Async wrapper over the static RedisHelper plus a polling lock. Lock stores a random token with
 * NX and an expiry; the returned RedisClientLock later passes that token to DelIfEqualAsync, so
 * release cannot delete a lock someone else took after this one expired.
 */
namespace Norlavo.SYS.Core.Redis;

/// <summary>
/// Redis 客户端：包装启动时初始化的 RedisHelper（CSRedisCore），键带 Cache:InstanceName 前缀
/// </summary>
public class RedisClient
{
    /// <summary>带过期秒数写入；exists 为 Nx 时仅当键不存在才写（用作锁），为空时总是写</summary>
    public Task<bool> SetAsync(string key, string value, int expireSeconds, RedisExistence? exists = null)
        => RedisHelper.SetAsync(key, value, expireSeconds, exists == null ? null : exists == RedisExistence.Nx ? CSRedis.RedisExistence.Nx : CSRedis.RedisExistence.Xx);

    public Task<string> GetAsync(string key) => RedisHelper.GetAsync(key);

    public Task<long> DelAsync(string key) => RedisHelper.DelAsync(key);

    /// <summary>服务是否在运行</summary>
    public bool Ping() => RedisHelper.Ping();

    public Task<bool> ExpireAsync(string key, int seconds) => RedisHelper.ExpireAsync(key, seconds);

    /// <summary>键的值等于 value 时才删除（原子操作，释放自己持有的锁）</summary>
    public Task DelIfEqualAsync(string key, string value)
        => RedisHelper.EvalAsync("if redis.call('get', KEYS[1]) == ARGV[1] then return redis.call('del', KEYS[1]) else return 0 end", key, value);

    /// <summary>
    /// 取锁：在 timeoutMs 毫秒内反复尝试，取得的锁 timeoutMs 毫秒后自动过期；取不到时为 null
    /// </summary>
    public RedisClientLock Lock(string key, int timeoutMs)
    {
        // One random token per Lock call marks this holder; the release script compares against
        // it.
        var value = Guid.NewGuid().ToString("N");
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        do
        {
            // timeoutMs is both the wait budget and the lock lifetime: 5000 waits up to about 5 s
            // and the lock expires 5 s after it is taken.
            if (RedisHelper.Instance.Set(key, value, TimeSpan.FromMilliseconds(timeoutMs), CSRedis.RedisExistence.Nx))
                return new RedisClientLock(this, key, value);
            // Blocks the thread between tries; at least one try is made even with timeoutMs 0.
            Thread.Sleep(50);
        } while (DateTime.UtcNow < deadline);
        // Callers must check for null before using the lock.
        return null;
    }
}
