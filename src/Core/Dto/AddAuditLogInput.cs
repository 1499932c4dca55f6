/*
 * Holds the caller-described part of a new audit entry; operator, tenant and timestamps are not
 * carried here.
 */
using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core.Enum;

namespace Norlavo.SYS.Core.Dto;

/// <summary>
/// 新增审计日志的输入，按名称映射到审计日志
/// </summary>
public class AddAuditLogInput
{
    [Required(ErrorMessage = "事件类型不能为空")]
    public EventTypeEnum EventType { get; set; }

    public string Business { get; set; }

    public string EntityName { get; set; }

    public string Description { get; set; }

    public string ChangAdd { get; set; }

    public string ChangMid { get; set; }

    public string ChangDel { get; set; }

    public long ElapsedTime { get; set; }
}
