/*
 * Audit event kinds numbered from 1, so 0 is not a member; each Description attribute holds the
 * display name.
 */
using System.ComponentModel;

namespace Norlavo.SYS.Core.Enum;

/// <summary>
/// 审计事件类型
/// </summary>
public enum EventTypeEnum
{
    [Description("新增")]
    Add = 1,

    [Description("编辑")]
    Edit = 2,

    [Description("删除")]
    Del = 3,

    [Description("批量新增")]
    BatchAdd = 4,

    [Description("批量编辑")]
    Batchedit = 5,

    [Description("自定义事件")]
    CustomEvent = 6,
}
