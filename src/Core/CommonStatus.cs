namespace Norlavo.SYS.Core;

/// <summary>
/// 公共状态
/// </summary>
public enum CommonStatus
{
    /// <summary>正常</summary>
    ENABLE = 0,

    /// <summary>停用</summary>
    DISABLE = 1,

    /// <summary>删除</summary>
    DELETED = 2,
}
