using System;
using System.Threading;
using System.Threading.Tasks;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.DistributedLock;

/// <summary>
/// 分布式锁服务接口
/// 用于控制跨进程的资源访问
/// </summary>
public interface IDistributedLockService
{
    /// <summary>
    /// 尝试获取分布式锁
    /// </summary>
    /// <param name="lockKey">锁的唯一键名</param>
    /// <param name="expiry">锁的过期时间</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>锁句柄，用于释放锁</returns>
    Task<IDistributedLockHandle?> AcquireLockAsync(string lockKey, TimeSpan expiry, CancellationToken cancellationToken = default);
}
