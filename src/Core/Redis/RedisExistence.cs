namespace Norlavo.SYS.Core.Redis;

/// <summary>
/// 写入条件：Nx 仅当键不存在，Xx 仅当键存在
/// </summary>
public enum RedisExistence
{
    Nx,
    Xx,
}
