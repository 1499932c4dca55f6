using System;
using System.Threading;
using System.Threading.Tasks;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.DistributedLock;

/// <summary>
/// 分布式锁句柄接口
/// 用于管理分布式锁的生命周期和释放
/// </summary>
public interface IDistributedLockHandle : IAsyncDisposable
{
    /// <summary>
    /// 获取锁的键名
    /// </summary>
    string LockKey { get; }

    /// <summary>
    /// 获取锁是否已经被释放
    /// </summary>
    bool IsReleased { get; }

    /// <summary>
    /// 续期锁的过期时间
    /// </summary>
    /// <param name="expiry">新的过期时间</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>续期是否成功</returns>
    Task<bool> RenewAsync(TimeSpan expiry, CancellationToken cancellationToken = default);
}
