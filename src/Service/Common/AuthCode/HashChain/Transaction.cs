/*
 * Describes one operation on an authorization code in a serializable shape. Issue builds an ISSUE
 * record with only the code and timestamp, and Redeem builds a REDEEM record that also carries the
 * device fingerprint and activation IP. All properties are init-only, so a transaction cannot
 * change after it is built.
 */
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;

/// <summary>
/// 通用交易类，用于哈希计算
/// </summary>
public class Transaction
{
    /// <summary>
    /// The fixed camelCase JSON names keep the serialized text the same even if a C# property is
    /// renamed.
    /// </summary>
    [JsonPropertyName("operationType")]
    public string OperationType { get; init; } = default!;

    [JsonPropertyName("authorizationCode")]
    public string AuthorizationCode { get; init; } = default!;

    [JsonPropertyName("timestamp")]
    public long Timestamp { get; init; }

    [JsonPropertyName("deviceFingerprint")]
    public string? DeviceFingerprint { get; init; }

    [JsonPropertyName("activationIP")]
    public string? ActivationIP { get; init; }

    /// <summary>
    /// 发行操作交易
    /// </summary>
    public static Transaction Issue(string authorizationCode, long timestamp) => new()
    {
        OperationType = "ISSUE",
        AuthorizationCode = authorizationCode,
        Timestamp = timestamp,
        DeviceFingerprint = null,
        ActivationIP = null
    };

    /// <summary>
    /// 激活操作交易
    /// </summary>
    public static Transaction Redeem(string authorizationCode, string? deviceFingerprint, string? activationIP, long timestamp) => new()
    {
        OperationType = "REDEEM",
        AuthorizationCode = authorizationCode,
        DeviceFingerprint = deviceFingerprint,
        ActivationIP = activationIP,
        Timestamp = timestamp
    };
}
