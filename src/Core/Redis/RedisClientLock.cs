/*
 * Handle returned by RedisClient.Lock; use it in a using block so Dispose releases the lock.
 */
namespace Norlavo.SYS.Core.Redis;

/// <summary>
/// 持有的 Redis 锁：释放时只删除自己写入的值
/// </summary>
public class RedisClientLock : IDisposable
{
    private readonly RedisClient _client;
    private readonly string _key;
    private readonly string _value;

    internal RedisClientLock(RedisClient client, string key, string value)
    {
        _client = client;
        _key = key;
        _value = value;
    }

    /// <summary>
    /// Waits synchronously on the compare-and-delete; if another holder now owns the key, nothing
    /// is deleted.
    /// </summary>
    public void Dispose() => _client.DelIfEqualAsync(_key, _value).GetAwaiter().GetResult();
}
