/*
 * Keeps authorization codes in an append-only hash chain of blocks held by ILedgerStorage and
 * derives each code's current state by replaying that chain. Every mutating call takes the same
 * distributed lock, loads all blocks, checks hash links with ValidateChain, rebuilds a
 * code-to-state map with BuildState, and appends one new block made by CreateBlock. Issuing adds
 * ISSUE transactions; redeeming adds one REDEEM transaction that binds a code to a device
 * fingerprint and IP, allowing one device per code and one code per device. Reads reload and
 * validate the whole chain without the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Furion.DependencyInjection;
using Norlavo.SYS.Application.Service.Common.AuthCode.DistributedLock;
using Norlavo.SYS.Application.Service.Common.AuthCode.Storage;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;

/// <summary>
/// 分布式链式账本服务
/// 支持多实例部署，通过分布式锁确保账本操作的原子性
/// </summary>
public class DistributedLedgerService : ITransient
{
    private readonly ILedgerStorage _storage;
    private readonly IDistributedLockService _lockService;
    /// <summary>
    /// A single key shared by every writing method, so issuing, redeeming, initializing and
    /// fingerprinting serialize across all instances rather than per code.
    /// </summary>
    private const string LockKey = "authcode:ledger";
    /// <summary>
    /// Lock lifetime requested on every acquire; the load, validation and append must finish within
    /// it for the lock to still cover the write.
    /// </summary>
    private static readonly TimeSpan LockExpiry = TimeSpan.FromMinutes(5);

    public DistributedLedgerService(ILedgerStorage storage, IDistributedLockService lockService)
    {
        _storage = storage;
        _lockService = lockService;
    }

    /// <summary>
    /// 初始化账本存储
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // The handle is disposed by await using when the method exits, on both normal return and
        // exception.
        await using var lockHandle = await _lockService.AcquireLockAsync(LockKey, LockExpiry, cancellationToken);
        // An instance that loses the race waits one second and returns without initializing or
        // validating, leaving that work to the lock holder.
        if (lockHandle == null)
        {
            // 未获取到锁时等待片刻后返回
            await Task.Delay(1000, cancellationToken);
            return;
        }

        await _storage.InitializeAsync(cancellationToken);

        // 获取锁的实例负责初始化并验证链完整性
        var blocks = await _storage.LoadBlocksAsync(cancellationToken);
        // Throws if storage holds no blocks, so initialization fails unless InitializeAsync on the
        // storage leaves at least a genesis block.
        ValidateChain(blocks);
    }

    /// <summary>
    /// 发行单个授权码
    /// </summary>
    public async Task<AuthorizationCodeState> IssueAsync(string authorizationCode, CancellationToken cancellationToken = default)
    {
        var result = await IssueBatchAsync(new[] { authorizationCode }, cancellationToken);
        // IssueBatchAsync rejects a blank code with ArgumentException before First() runs, so
        // First() only sees a one-element list.
        return result.First();
    }

    /// <summary>
    /// 批量发行授权码
    /// </summary>
    public async Task<List<AuthorizationCodeState>> IssueBatchAsync(IEnumerable<string> authorizationCodes, CancellationToken cancellationToken = default)
    {
        // Codes are trimmed and blank entries dropped, so the list can be shorter than the input;
        // a null element makes Trim throw.
        var codes = authorizationCodes
            .Select(c => c.Trim())
            .Where(c => !string.IsNullOrEmpty(c))
            .ToList();

        if (!codes.Any())
        {
            throw new ArgumentException("授权码列表不能为空。", nameof(authorizationCodes));
        }

        // Unlike InitializeAsync, a failed acquire here is an error the caller must retry.
        await using var lockHandle = await _lockService.AcquireLockAsync(LockKey, LockExpiry, cancellationToken);
        if (lockHandle == null)
        {
            throw new InvalidOperationException("无法获取分布式锁，请稍后重试。");
        }

        try
        {
            // 加载现有区块
            var blocks = await _storage.LoadBlocksAsync(cancellationToken);
            ValidateChain(blocks);

            // State is built once from the loaded chain and not updated inside the loop, so each
            // code is checked only against what was already in the ledger.
            var state = BuildState(blocks);
            var newStates = new List<AuthorizationCodeState>();
            var transactions = new List<Transaction>();
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // 检查所有授权码是否已存在
            foreach (var code in codes)
            {
                // BuildState only produces ISSUED or REDEEMED, so any code already present in the
                // ledger ends the whole batch with an exception and nothing is written.
                if (state.TryGetValue(code, out var existing))
                {
                    if (existing.Status == "REDEEMED")
                    {
                        throw new InvalidOperationException($"授权码 {code} 已核销，无法重复发行。");
                    }
                    if (existing.Status == "ISSUED")
                    {
                        throw new InvalidOperationException($"授权码 {code} 已存在。");
                    }
                }

                // Every transaction in the batch shares one timestamp, taken once before the loop.
                transactions.Add(Transaction.Issue(code, now));
                newStates.Add(new AuthorizationCodeState(code, "ISSUED", now, null, null));
            }

            // 批量创建区块（一个区块包含所有授权码）
            if (transactions.Any())
            {
                // All codes go into one block; for example, three codes yield a single block
                // holding three ISSUE transactions, with its index one past the last block.
                var block = CreateBlock(blocks, transactions, now);
                await _storage.AppendBlockAsync(block, cancellationToken);
                Console.WriteLine($"批量发行 {transactions.Count} 个授权码，写入区块 {block.Index}");
            }

            return newStates;
        }
        catch
        {
            // On any failure, including a rejected code, the lock's lease is renewed for one
            // minute before the exception propagates.
            await lockHandle.RenewAsync(TimeSpan.FromMinutes(1), cancellationToken);
            throw;
        }
    }

    /// <summary>
    /// 核销授权码
    /// </summary>
    public async Task<AuthorizationCodeState> VerifyAndRedeemAsync(
        string authorizationCode,
        string deviceFingerprint,
        string activationIP,
        CancellationToken cancellationToken = default)
    {
        // A null code throws NullReferenceException here, while the fingerprint and IP below are
        // null-tolerant and fail with ArgumentException instead.
        authorizationCode = authorizationCode.Trim();
        if (authorizationCode.Length == 0)
        {
            throw new ArgumentException("授权码不能为空。", nameof(authorizationCode));
        }

        deviceFingerprint = deviceFingerprint?.Trim();
        if (string.IsNullOrEmpty(deviceFingerprint))
        {
            throw new ArgumentException("设备特征码不能为空。", nameof(deviceFingerprint));
        }

        activationIP = activationIP?.Trim();
        if (string.IsNullOrEmpty(activationIP))
        {
            throw new ArgumentException("激活IP不能为空。", nameof(activationIP));
        }

        await using var lockHandle = await _lockService.AcquireLockAsync(LockKey, LockExpiry, cancellationToken);
        if (lockHandle == null)
        {
            throw new InvalidOperationException("无法获取分布式锁，请稍后重试。");
        }

        try
        {
            // 加载现有区块
            var blocks = await _storage.LoadBlocksAsync(cancellationToken);
            ValidateChain(blocks);

            var state = BuildState(blocks);

            // 检查授权码状态
            if (!state.TryGetValue(authorizationCode, out var codeState))
            {
                throw new KeyNotFoundException("授权码不存在。");
            }

            // A redeemed code is idempotent for the same device: an ordinal, case-sensitive match
            // on the fingerprint returns the stored state, including its original redeem timestamp
            // and IP, and no block is appended.
            if (codeState.Status == "REDEEMED")
            {
                // 如果授权码已核销，检查是否是同一设备上的重复激活
                if (!string.IsNullOrEmpty(codeState.DeviceFingerprint) &&
                    codeState.DeviceFingerprint.Equals(deviceFingerprint, StringComparison.Ordinal))
                {
                    // 相同设备，允许重复激活，直接返回现有状态
                    Console.WriteLine($"授权码 {authorizationCode} 在相同设备 {deviceFingerprint} 上重复激活");
                    return codeState; // 返回现有的核销状态，不创建新区块
                }
                else
                {
                    // 不同设备，拒绝核销
                    throw new InvalidOperationException($"授权码已在其他设备上激活，设备特征码: {codeState.DeviceFingerprint}");
                }
            }

            // 检查设备特征码是否被其他授权码使用（防止一码多绑）
            var deviceConflict = state.Values
                .FirstOrDefault(s => s.Status == "REDEEMED"
                    && !string.IsNullOrEmpty(s.DeviceFingerprint)
                    && s.DeviceFingerprint.Equals(deviceFingerprint, StringComparison.Ordinal)
                    && !s.AuthorizationCode.Equals(authorizationCode, StringComparison.Ordinal));

            if (deviceConflict != null)
            {
                throw new InvalidOperationException($"设备特征码 {deviceFingerprint} 已被授权码 {deviceConflict.AuthorizationCode} 使用");
            }

            // 创建核销交易和新区块（包含设备特征码和IP信息）
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The REDEEM transaction carries fingerprint and IP so BuildState can later reproduce
            // the binding that the checks above rely on.
            var transactions = new List<Transaction>
            {
                Transaction.Redeem(authorizationCode, deviceFingerprint, activationIP, now)
            };

            var block = CreateBlock(blocks, transactions, now);
            await _storage.AppendBlockAsync(block, cancellationToken);

            Console.WriteLine($"授权码 {authorizationCode} 已核销并写入区块 {block.Index}，设备: {deviceFingerprint}，IP: {activationIP}");

            // The returned state mirrors what BuildState will produce from the new transaction on
            // the next load.
            return new AuthorizationCodeState(authorizationCode, "REDEEMED", now, deviceFingerprint, activationIP);
        }
        catch
        {
            // Same lease renewal as in IssueBatchAsync, covering missing codes, device conflicts
            // and storage failures.
            await lockHandle.RenewAsync(TimeSpan.FromMinutes(1), cancellationToken);
            throw;
        }
    }

    /// <summary>
    /// 获取授权码状态
    /// </summary>
    public async Task<AuthorizationCodeState?> GetStateAsync(string authorizationCode, CancellationToken cancellationToken = default)
    {
        // Blank input returns null instead of throwing; a null argument still throws on Trim.
        authorizationCode = authorizationCode.Trim();
        if (authorizationCode.Length == 0)
        {
            return null;
        }

        // Read paths take no lock, so they can see the chain before or after a concurrent append,
        // and still throw if validation fails.
        var blocks = await _storage.LoadBlocksAsync(cancellationToken);
        ValidateChain(blocks);

        var state = BuildState(blocks);
        return state.TryGetValue(authorizationCode, out var existing) ? existing : null;
    }

    /// <summary>
    /// 获取所有可用（未核销）的授权码
    /// </summary>
    public async Task<IReadOnlyList<AuthorizationCodeState>> GetAvailableCodesAsync(CancellationToken cancellationToken = default)
    {
        var blocks = await _storage.LoadBlocksAsync(cancellationToken);
        ValidateChain(blocks);

        var state = BuildState(blocks);
        // Ordered by the timestamp of the ISSUE transaction, oldest first.
        var available = state.Values
            .Where(s => s.Status == "ISSUED")  // 只返回已发行未核销的授权码
            .OrderBy(s => s.Timestamp)
            .ToList();

        return available;
    }

    /// <summary>
    /// 重新生成区块链指纹
    /// </summary>
    public async Task RegenerateFingerprintAsync(CancellationToken cancellationToken = default)
    {
        await using var lockHandle = await _lockService.AcquireLockAsync(LockKey, LockExpiry, cancellationToken);
        if (lockHandle == null)
        {
            throw new InvalidOperationException("无法获取分布式锁，请稍后重试。");
        }

        // 加载所有区块
        var blocks = await _storage.LoadBlocksAsync(cancellationToken);
        // Checked before ValidateChain so the empty case gets its own message.
        if (blocks.Count == 0)
        {
            throw new InvalidOperationException("账本为空或缺少创世区块，无法生成指纹。");
        }

        // 验证链的完整性
        ValidateChain(blocks);

        // 计算指纹 = SHA256(所有区块的哈希拼接)
        using var hash = SHA256.Create();
        // Block hashes are joined in chain order with no separator, so reordering blocks changes
        // the fingerprint.
        var combinedHashes = string.Join("", blocks.Select(b => b.Hash));
        var bytes = Encoding.UTF8.GetBytes(combinedHashes);
        var hashBytes = hash.ComputeHash(bytes);
        // Convert.ToHexString yields 64 uppercase hex characters for the 32-byte SHA-256 digest.
        var fingerprint = Convert.ToHexString(hashBytes);

        // 保存指纹
        await _storage.UpdateFingerprintAsync(fingerprint, blocks.Count, cancellationToken);

        Console.WriteLine($"账本指纹已重新生成，共 {blocks.Count} 个区块");
    }

    #region Private Methods

    /// <summary>
    /// Recomputes each block's hash and compares it ordinally with the stored one, then checks that
    /// each PreviousHash equals the hash of the block before it, with the genesis block pointing at
    /// "0".
    /// </summary>
    private void ValidateChain(IReadOnlyList<Block> blocks)
    {
        if (blocks.Count == 0)
        {
            throw new InvalidOperationException("账本为空或缺少创世区块。");
        }

        for (var i = 0; i < blocks.Count; i++)
        {
            var block = blocks[i];
            var calculatedHash = block.CalculateHash();
            if (!string.Equals(block.Hash, calculatedHash, StringComparison.Ordinal))
            {
                throw new InvalidOperationException($"区块 {block.Index} 的哈希不匹配，账本可能已被篡改。");
            }

            if (i == 0)
            {
                if (!string.Equals(block.PreviousHash, "0", StringComparison.Ordinal))
                {
                    throw new InvalidOperationException("创世区块的 PreviousHash 必须为 0。");
                }
            }
            else
            {
                var previous = blocks[i - 1];
                if (!string.Equals(block.PreviousHash, previous.Hash, StringComparison.Ordinal))
                {
                    throw new InvalidOperationException($"区块 {block.Index} 的 PreviousHash 与区块 {previous.Index} 不一致。");
                }
            }
        }
    }

    /// <summary>
    /// Replays transactions in chain order, so the last operation on a code wins; a code issued in
    /// block 1 and redeemed in block 3 ends as REDEEMED with the redeem timestamp, fingerprint and
    /// IP.
    /// </summary>
    private static Dictionary<string, AuthorizationCodeState> BuildState(IEnumerable<Block> blocks)
    {
        var state = new Dictionary<string, AuthorizationCodeState>(StringComparer.Ordinal);

        foreach (var block in blocks)
        {
            foreach (var tx in block.Transactions)
            {
                // Operation types other than ISSUE and REDEEM fall through without changing state.
                switch (tx.OperationType)
                {
                    case "ISSUE":
                        state[tx.AuthorizationCode] = new AuthorizationCodeState(
                            tx.AuthorizationCode,
                            "ISSUED",
                            tx.Timestamp,
                            null,
                            null);
                        break;
                    case "REDEEM":
                        state[tx.AuthorizationCode] = new AuthorizationCodeState(
                            tx.AuthorizationCode,
                            "REDEEMED",
                            tx.Timestamp,
                            tx.DeviceFingerprint,
                            tx.ActivationIP);
                        break;
                }
            }
        }

        return state;
    }

    /// <summary>
    /// Links the new block to the last existing one: if the last block has index 4, the new block
    /// gets index 5 and that block's hash as PreviousHash; on an empty list it becomes a genesis
    /// block with index 0 and PreviousHash "0".
    /// </summary>
    private static Block CreateBlock(
        IReadOnlyList<Block> existingBlocks,
        IReadOnlyList<Transaction> transactions,
        long timestamp)
    {
        var prev = existingBlocks.Count > 0 ? existingBlocks[^1] : null;
        var block = new Block
        {
            Index = prev != null ? prev.Index + 1 : 0,
            Timestamp = timestamp,
            Transactions = transactions,
            PreviousHash = prev?.Hash ?? "0"
        };
        // Hash is assigned after every other field is set, so a later ValidateChain recomputation
        // on the stored block gives the same value.
        block.Hash = block.CalculateHash();
        return block;
    }

    #endregion
}
