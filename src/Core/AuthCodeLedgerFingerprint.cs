/*
 * Stores one fingerprint string for the ledger, with its block count and when it was last updated.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 授权码账本的指纹（全部区块哈希的摘要）
/// </summary>
public class AuthCodeLedgerFingerprint : EntityBase
{
    public string Fingerprint { get; set; }

    public int BlockCount { get; set; }

    public DateTime LastUpdated { get; set; }
}
