/*
 * Row of table SYS_EMAIL_LOG recording one send: sender, From/To/Cc/Bcc, subject, body, and the
 * outcome in Status beside ErrorMessage. Not an EntityTenant, so TenantId is a plain column.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core.Entity.Log;

/// <summary>
/// 邮件发送日志（日志库）
/// </summary>
[Table("SYS_EMAIL_LOG")]
public class EmailLog
{
    public long Id { get; set; }

    public long UserId { get; set; }

    public string UserName { get; set; }

    public string From { get; set; }

    public string To { get; set; }

    public string Cc { get; set; }

    public string Bcc { get; set; }

    public string Subject { get; set; }

    public string Body { get; set; }

    /// <summary>发送成功 / 发送失败</summary>
    public string Status { get; set; }

    public string ErrorMessage { get; set; }

    public long? TenantId { get; set; }

    public DateTime CreateTime { get; set; }
}
