/*
 * Immutable snapshot of an authorization code's status at a timestamp, with an optional device
 * fingerprint and activation IP.
 */
namespace Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;

public record AuthorizationCodeState(
    string AuthorizationCode,
    string Status,
    long Timestamp,
    string? DeviceFingerprint = null,
    string? ActivationIP = null
);
