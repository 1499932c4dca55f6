/*
 * Stores hash-chain blocks as database rows and keeps a ledger fingerprint, which is a SHA-256
 * over the concatenated hashes of all blocks in index order. InitializeAsync and AppendBlockAsync
 * write while holding one semaphore, then recompute the fingerprint and replace the stored record.
 * LoadBlocksAsync rebuilds Block objects from the rows and also feeds the fingerprint computation.
 * ValidateFingerprintAsync compares a supplied value against a fingerprint freshly recomputed from
 * the current rows.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;

using Microsoft.EntityFrameworkCore;

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Util;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.Storage;

/// <summary>
/// 数据库账本存储实现
/// </summary>
public class DatabaseLedgerStorage : ILedgerStorage, ITransient
{
    private readonly IRepository<AuthCodeBlock> _blockRepository;
    private readonly IRepository<AuthCodeLedgerFingerprint> _fingerprintRepository;
    /// <summary>
    /// Allows only one writer at a time, but only among calls on this instance, since each instance
    /// creates its own semaphore.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);

    public DatabaseLedgerStorage(
        IRepository<AuthCodeBlock> blockRepository,
        IRepository<AuthCodeLedgerFingerprint> fingerprintRepository)
    {
        _blockRepository = blockRepository;
        _fingerprintRepository = fingerprintRepository;
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            // 检查是否有创世区块
            var genesisExists = await _blockRepository.DetachedEntities
                .CountAsync(b => b.BlockIndex == 0, cancellationToken);

            // A genesis block is created only when no index-0 row exists. On later calls the
            // existing blocks are left alone, but the fingerprint is still recomputed and
            // rewritten.
            if (genesisExists == 0)
            {
                // 创建创世区块
                var genesisBlock = new Block
                {
                    Index = 0,
                    Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    Transactions = Array.Empty<Transaction>(),
                    PreviousHash = "0"
                };
                genesisBlock.Hash = genesisBlock.CalculateHash();

                // Calls the internal writer because the semaphore is already held here.
                // SemaphoreSlim is not reentrant, so calling AppendBlockAsync would wait on itself
                // forever.
                await AppendBlockInternalAsync(genesisBlock, cancellationToken);
                Console.WriteLine("创世区块已创建");
            }

            // 更新账本指纹
            var fingerprint = await ComputeCurrentFingerprintAsync(cancellationToken);
            // The block count is stored next to the fingerprint. It is counted after the insert,
            // so a fresh ledger records 1.
            var blockCount = await _blockRepository.DetachedEntities.CountAsync(cancellationToken);
            await UpdateFingerprintAsync(fingerprint, blockCount, cancellationToken);
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<List<Block>> LoadBlocksAsync(CancellationToken cancellationToken = default)
    {
        // Ordering by BlockIndex keeps the fingerprint's concatenation order stable. These reads
        // use untracked entities and do not take the semaphore.
        var blockEntities = await _blockRepository.DetachedEntities
            .OrderBy(b => b.BlockIndex)
            .ToListAsync(cancellationToken);

        var blocks = new List<Block>();
        foreach (var entity in blockEntities)
        {
            // Null or empty JSON becomes an empty array. Otherwise the text is read back with the
            // same options used when writing it.
            var transactions = string.IsNullOrEmpty(entity.TransactionsJson)
                ? Array.Empty<Transaction>()
                : JsonSerializer.Deserialize<Transaction[]>(entity.TransactionsJson, SerializerOptions)!;

            blocks.Add(new Block
            {
                Index = entity.BlockIndex,
                Timestamp = entity.Timestamp,
                Transactions = transactions,
                PreviousHash = entity.PreviousHash,
                Hash = entity.Hash
            });
        }

        return blocks;
    }

    public async Task AppendBlockAsync(Block block, CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            // The block is stored as given, so the caller must supply it with its Hash already
            // computed.
            await AppendBlockInternalAsync(block, cancellationToken);

            // 更新账本指纹
            var fingerprint = await ComputeCurrentFingerprintAsync(cancellationToken);
            var blockCount = await _blockRepository.DetachedEntities.CountAsync(cancellationToken);
            await UpdateFingerprintAsync(fingerprint, blockCount, cancellationToken);
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task AppendBlockInternalAsync(Block block, CancellationToken cancellationToken)
    {
        var entity = new AuthCodeBlock
        {
            BlockIndex = block.Index,
            Timestamp = block.Timestamp,
            TransactionsJson = JsonSerializer.Serialize(block.Transactions, SerializerOptions),
            PreviousHash = block.PreviousHash,
            Hash = block.Hash,
            CreatedTime = DateTime.UtcNow
        };

        await _blockRepository.InsertNowAsync(entity);
        Console.WriteLine($"区块 {block.Index} 已写入数据库");
    }

    public async Task<string> GetFingerprintAsync(CancellationToken cancellationToken = default)
    {
        // Picks the newest record by LastUpdated. If no record exists it returns an empty string,
        // which is also what an empty chain yields when the fingerprint is computed.
        var fingerprint = await _fingerprintRepository.DetachedEntities
            .OrderByDescending(f => f.LastUpdated)
            .FirstOrDefaultAsync(cancellationToken);

        return fingerprint?.Fingerprint ?? string.Empty;
    }

    public async Task UpdateFingerprintAsync(string fingerprint, int blockCount, CancellationToken cancellationToken = default)
    {
        // 清除旧的指纹记录
        var oldFingerprints = await _fingerprintRepository.DetachedEntities.ToListAsync(cancellationToken);
        if (oldFingerprints.Any())
        {
            // Every existing record is deleted before the new one is inserted, leaving a single
            // current fingerprint. The change tracker is cleared first so that deleting these
            // untracked copies does not clash with already tracked instances.
            await _fingerprintRepository.ChangeTrackerClear().DeleteNowAsync(oldFingerprints);
        }

        // 添加新指纹记录
        var entity = new AuthCodeLedgerFingerprint
        {
            Fingerprint = fingerprint,
            BlockCount = blockCount,
            LastUpdated = DateTime.UtcNow
        };

        await _fingerprintRepository.InsertNowAsync(entity);
        Console.WriteLine($"账本指纹已更新: {fingerprint}");
    }

    public async Task<bool> ValidateFingerprintAsync(string expectedFingerprint, CancellationToken cancellationToken = default)
    {
        var currentFingerprint = await ComputeCurrentFingerprintAsync(cancellationToken);
        // The comparison is ordinal and case-sensitive, so the expected value must be uppercase
        // hex, as produced below.
        return string.Equals(expectedFingerprint, currentFingerprint, StringComparison.Ordinal);
    }

    private async Task<string> ComputeCurrentFingerprintAsync(CancellationToken cancellationToken)
    {
        var blocks = await LoadBlocksAsync(cancellationToken);
        // With no blocks, the result is an empty string rather than the hash of empty input.
        if (!blocks.Any())
        {
            return string.Empty;
        }

        using var hash = SHA256.Create();
        // The hashes are joined with no separator. For example, two blocks with hashes A and B
        // give the 128-character string AB, which is then hashed.
        var combinedHashes = string.Join("", blocks.Select(b => b.Hash));
        var bytes = Encoding.UTF8.GetBytes(combinedHashes);
        var hashBytes = hash.ComputeHash(bytes);
        return Convert.ToHexString(hashBytes);
    }

    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = false
    };
}
