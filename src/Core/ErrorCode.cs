using Furion.FriendlyException;

namespace Norlavo.SYS.Core;

/// <summary>
/// 错误码与提示信息
/// </summary>
[ErrorCodeType]
public enum ErrorCode
{
    /// <summary>用户名或密码不正确</summary>
    [ErrorCodeItemMetadata("用户名或密码不正确")]
    D1000,

    /// <summary>记录不存在</summary>
    [ErrorCodeItemMetadata("记录不存在")]
    D1004,

    /// <summary>账号已冻结</summary>
    [ErrorCodeItemMetadata("账号已冻结")]
    D1017,
}
