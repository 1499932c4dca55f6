using System.ComponentModel;

namespace Norlavo.SYS.Core.Enum;

/// <summary>
/// 审计事件类型；用户服务的写法是审计日志各分支的别名：
/// Create 同 Add，Update 同 Edit，Delete 同 Del，GrantRole 同 Batchedit，Reset 同 CustomEvent
/// </summary>
public enum EventTypeEnum
{
    [Description("新增")]
    Add = 1,
    Create = 1,

    [Description("编辑")]
    Edit = 2,
    Update = 2,

    [Description("删除")]
    Del = 3,
    Delete = 3,

    [Description("批量新增")]
    BatchAdd = 4,

    [Description("批量编辑")]
    Batchedit = 5,
    GrantRole = 5,

    [Description("自定义事件")]
    CustomEvent = 6,
    Reset = 6,
}
