/*
 * Defines upper-case string constants used as operation type names and authorization code status
 * names in the hash-chain namespace.
 */
namespace Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;

/// <summary>
/// 操作类型常量
/// </summary>
public static class OperationTypes
{
    public const string Issue = "ISSUE";
    public const string Redeem = "REDEEM";
}

/// <summary>
/// 授权码状态常量
/// </summary>
public static class AuthorizationCodeStatus
{
    public const string Issued = "ISSUED";
    public const string Redeemed = "REDEEMED";
}
