/*
 * Method-only attribute whose properties are set as named arguments, e.g. [AuditLog(EventType =
 * EventTypeEnum.Edit)].
 */
using Norlavo.SYS.Core.Enum;

namespace Norlavo.SYS.Core.Dto;

/// <summary>
/// 标记接口的审计信息：事件类型、业务、实体名称
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class AuditLogAttribute : Attribute
{
    public EventTypeEnum EventType { get; set; }

    public string Business { get; set; }

    public string EntityName { get; set; }
}
