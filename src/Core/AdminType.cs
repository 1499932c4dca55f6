namespace Norlavo.SYS.Core;

/// <summary>
/// 账号类型
/// </summary>
public enum AdminType
{
    /// <summary>超级管理员</summary>
    SuperAdmin = 1,

    /// <summary>系统管理员</summary>
    SysAdmin = 2,

    /// <summary>普通账号</summary>
    NotAdmin = 3,

    /// <summary>集团超级管理员</summary>
    GroupSuperAdmin = 4,
}
