/*
 * Stored ledger block: an index, a Unix-seconds timestamp, transactions as JSON text, and the hash
 * strings for itself and its predecessor.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 授权码账本的区块
/// </summary>
public class AuthCodeBlock : EntityBase
{
    public int BlockIndex { get; set; }

    /// <summary>Unix 秒</summary>
    public long Timestamp { get; set; }

    public string TransactionsJson { get; set; }

    public string PreviousHash { get; set; }

    public string Hash { get; set; }
}
