/*
 * Represents one block in the authorization-code hash chain. Each block holds an index, a
 * Unix-seconds timestamp, its transactions and the previous block's hash. CalculateHash derives
 * the block's own SHA-256 hash from those fields, which links each block to the one before it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;

/// <summary>
/// 授权码区块链的区块
/// </summary>
public class Block
{
    [JsonPropertyName("index")]
    public int Index { get; set; }

    [JsonPropertyName("timestamp")]
    public long Timestamp { get; set; }

    [JsonPropertyName("transactions")]
    public IReadOnlyList<Transaction> Transactions { get; set; }

    [JsonPropertyName("previousHash")]
    public string PreviousHash { get; set; }

    /// <summary>
    /// This property is not part of the CalculateHash input, so it should be assigned from
    /// CalculateHash after the other fields are set.
    /// </summary>
    [JsonPropertyName("hash")]
    public string Hash { get; set; } = string.Empty;

    /// <summary>
    /// 计算区块哈希值
    /// </summary>
    public string CalculateHash()
    {
        using var sha256 = SHA256.Create();

        // 构建用于哈希的数据字符串
        var dataBuilder = new StringBuilder();
        // The fields are joined with '|' in a fixed order, and the transactions are serialized as
        // compact web-default JSON. Changing the order, the separator or the serializer options
        // changes every computed hash, so stored hashes would no longer match.
        dataBuilder.Append(Index)
                  .Append('|')
                  .Append(Timestamp)
                  .Append('|')
                  .Append(PreviousHash)
                  .Append('|')
                  .Append(JsonSerializer.Serialize(Transactions, TransactionSerializerOptions));

        var dataBytes = Encoding.UTF8.GetBytes(dataBuilder.ToString());
        var hashBytes = sha256.ComputeHash(dataBytes);
        // Produces uppercase hex: 64 characters for the 32-byte digest.
        return Convert.ToHexString(hashBytes);
    }

    private static readonly JsonSerializerOptions TransactionSerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = false
    };
}
