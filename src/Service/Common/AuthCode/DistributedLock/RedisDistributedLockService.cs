/*
 * Provides a distributed lock on top of a Redis client. AcquireLockAsync prefixes the caller's
 * key, asks the client for a lock lasting the given expiry, and wraps the result in a
 * RedisDistributedLockHandle. Acquisition runs synchronously inside the async method, and failures
 * and exceptions are logged to the console and returned as null instead of thrown.
 */
using Furion.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;
using Norlavo.SYS.Application.Service.Common.AuthCode.DistributedLock;
using Norlavo.SYS.Core.Redis;
using Norlavo.SYS.Core.Util;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.DistributedLock
{
    /// <summary>
    /// Redis分布式锁服务 - 使用RedisClient实现
    /// </summary>
    public class RedisDistributedLockService : IDistributedLockService, ITransient
    {
        /// <summary>
        /// The Redis client is resolved from this provider on each access to the Redis property,
        /// not cached.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Redis客户端
        /// </summary>
        private RedisClient Redis => RedisClientHelper.GetRequiredClient(_serviceProvider);

        public RedisDistributedLockService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// 获取分布式锁
        /// </summary>
        /// <param name="lockKey">锁键</param>
        /// <param name="expiry">锁过期时间</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>锁句柄，如果获取失败返回null</returns>
        public async Task<IDistributedLockHandle?> AcquireLockAsync(string lockKey, TimeSpan expiry, CancellationToken cancellationToken = default)
        {
            // 为锁键添加前缀，避免冲突
            var lockKeyWithPrefix = $"authcode:lock:{lockKey}";
            
            // 将TimeSpan转换为毫秒
            var timeoutMs = (int)expiry.TotalMilliseconds;

            try
            {
                // 使用同步方式获取锁（RedisClient不支持异步锁）
                var lockObj = Redis.Lock(lockKeyWithPrefix, timeoutMs);
                
                // A null result from Lock is treated as failing to acquire.
                if (lockObj == null)
                {
                    Console.WriteLine($"获取分布式锁失败: {lockKey}");
                    return null;
                }

                Console.WriteLine($"成功获取分布式锁: {lockKey}");
                // The handle keeps the unprefixed key, so its LockKey matches what the caller
                // passed in.
                return new RedisDistributedLockHandle(lockObj, lockKey);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"获取分布式锁时发生异常: {lockKey}, {ex.Message}");
                return null;
            }
        }
    }

    /// <summary>
    /// Redis分布式锁句柄实现
    /// </summary>
    internal class RedisDistributedLockHandle : IDistributedLockHandle
    {
        private readonly RedisClientLock _lockObj;
        private readonly string _lockKey;
        /// <summary>
        /// Set once release has been attempted, so later DisposeAsync calls do nothing.
        /// </summary>
        private bool _isReleased;

        public RedisDistributedLockHandle(RedisClientLock lockObj, string lockKey)
        {
            _lockObj = lockObj;
            _lockKey = lockKey;
        }

        public string LockKey => _lockKey;

        public bool IsReleased => _isReleased;

        /// <summary>
        /// 续期锁
        /// </summary>
        /// <param name="expiry">新的过期时间</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>是否成功续期</returns>
        public Task<bool> RenewAsync(TimeSpan expiry, CancellationToken cancellationToken = default)
        {
            // RedisClient的锁不支持续期功能
            Console.WriteLine($"RedisClient锁不支持续期功能: {_lockKey}");
            // Always false, so this handle never extends a lock.
            return Task.FromResult(false);
        }

        /// <summary>
        /// 释放锁
        /// </summary>
        public ValueTask DisposeAsync()
        {
            if (_isReleased)
                return ValueTask.CompletedTask;

            try
            {
                // Disposing the wrapped lock object is the release step; the work is synchronous,
                // so a completed ValueTask is returned.
                _lockObj?.Dispose();
                Console.WriteLine($"分布式锁已释放: {_lockKey}");
                _isReleased = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"释放分布式锁时发生异常: {_lockKey}, {ex.Message}");
                // The handle counts as released even when disposal throws, so the error is logged
                // once and neither retried nor rethrown.
                _isReleased = true;
            }

            return ValueTask.CompletedTask;
        }
    }
}
