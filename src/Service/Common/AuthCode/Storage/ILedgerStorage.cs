using Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.Storage;

/// <summary>
/// 账本存储接口
/// </summary>
public interface ILedgerStorage
{
    /// <summary>
    /// 初始化存储
    /// </summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 加载所有区块
    /// </summary>
    Task<List<Block>> LoadBlocksAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 追加新区块
    /// </summary>
    Task AppendBlockAsync(Block block, CancellationToken cancellationToken = default);

    /// <summary>
    /// 获取账本指纹
    /// </summary>
    Task<string> GetFingerprintAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 更新账本指纹
    /// </summary>
    Task UpdateFingerprintAsync(string fingerprint, int blockCount, CancellationToken cancellationToken = default);

    /// <summary>
    /// 验证账本指纹
    /// </summary>
    Task<bool> ValidateFingerprintAsync(string expectedFingerprint, CancellationToken cancellationToken = default);
}
