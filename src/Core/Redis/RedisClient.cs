namespace Norlavo.SYS.Core.Redis;

/// <summary>
/// Redis 客户端：包装启动时初始化的 RedisHelper（CSRedisCore），键带 Cache:InstanceName 前缀
/// </summary>
public class RedisClient
{
}
