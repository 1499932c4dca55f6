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

    /// <summary>用户服务删除自己时与 SQL 记录服务编辑不存在的记录时共用</summary>
    [ErrorCodeItemMetadata("记录不存在或不能删除自己")]
    D1002,

    /// <summary>记录不存在</summary>
    [ErrorCodeItemMetadata("记录不存在")]
    D1004,

    /// <summary>禁止为超级管理员分配角色</summary>
    [ErrorCodeItemMetadata("禁止为超级管理员分配角色")]
    D1009,

    /// <summary>没有权限操作该数据</summary>
    [ErrorCodeItemMetadata("没有权限操作该数据")]
    D1014,

    /// <summary>禁止删除系统管理员</summary>
    [ErrorCodeItemMetadata("禁止删除系统管理员")]
    D1015,

    /// <summary>禁止修改系统管理员状态</summary>
    [ErrorCodeItemMetadata("禁止修改系统管理员状态")]
    D1016,

    /// <summary>账号已冻结</summary>
    [ErrorCodeItemMetadata("账号已冻结")]
    D1017,

    /// <summary>禁止删除超级管理员</summary>
    [ErrorCodeItemMetadata("禁止删除超级管理员")]
    D1020,

    /// <summary>禁止为系统管理员分配角色</summary>
    [ErrorCodeItemMetadata("禁止为系统管理员分配角色")]
    D1024,

    /// <summary>状态值不正确</summary>
    [ErrorCodeItemMetadata("状态值不正确")]
    D1039,

    /// <summary>用户服务校验旧密码时与导入规则服务编辑不存在的规则时共用</summary>
    [ErrorCodeItemMetadata("旧密码输入错误或记录不存在")]
    D3000,

    /// <summary>账号不存在</summary>
    [ErrorCodeItemMetadata("账号不存在")]
    D3003,

    /// <summary>账号已存在</summary>
    [ErrorCodeItemMetadata("账号已存在")]
    D3004,

    /// <summary>更新的数据不存在</summary>
    [ErrorCodeItemMetadata("更新的数据不存在")]
    UpdateDataNotExist,

    /// <summary>记录不存在</summary>
    [ErrorCodeItemMetadata("记录不存在")]
    D3005,

    /// <summary>记录不存在</summary>
    [ErrorCodeItemMetadata("记录不存在")]
    D1503,

    /// <summary>文件格式不允许</summary>
    [ErrorCodeItemMetadata("文件格式不允许")]
    D9004,

    /// <summary>文件超过允许大小</summary>
    [ErrorCodeItemMetadata("文件超过允许大小")]
    D9005,
}
