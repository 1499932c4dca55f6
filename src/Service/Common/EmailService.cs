/*
 * Sends an HTML email using SMTP settings read from the EmailSettings configuration section on
 * each call. Every send attempt is recorded as an EmailLog through LogHelper. The log is marked
 * successful up front and switched to failed if the SMTP exchange throws. Connection,
 * authentication and send errors are caught and logged rather than returned to the caller.
 */
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using NLogUtilityTool;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;
using Norlavo.SYS.Core.Entity.Log;
using Norlavo.SYS.Core.Enum;
using Yitter.IdGenerator;
using MailKit.Net.Smtp;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Norlavo.SYS.Application.Service.Common;

[ApiDescriptionSettings(new[] { "系统功能" }, Name = "邮件功能", Order = 100)]
[Route("api/Email")]
public class EmailService : IEmailService, ITransient, IPrivateDependency, IDynamicApiController
{
    [HttpPost]
    public async Task SendEmail(SendEmailDto sendEmailDto)
    {
        // 获取发件人配置信息
        EmailSettingsDto _emailSettings = App.Configuration.GetSection("EmailSettings").Get<EmailSettingsDto>();

        MimeMessage message = new MimeMessage();

        // 添加发件人
        message.From.Add(new MailboxAddress(_emailSettings.SenderName, _emailSettings.SenderEmail));

        // 添加收件人
        message.To.AddRange(ParseAddresses(string.Join(",", sendEmailDto.To)));

        // 添加抄送和秘密抄送
        sendEmailDto.Cc ??= new List<string>();
        // Null Cc and Bcc lists are replaced with empty ones. This way string.Join produces ""
        // both for the parsed recipients and for the log fields.
        sendEmailDto.Bcc ??= new List<string>();
        message.Cc.AddRange(ParseAddresses(string.Join(",", sendEmailDto.Cc)));
        message.Bcc.AddRange(ParseAddresses(string.Join(",", sendEmailDto.Bcc)));

        // 主题
        message.Subject = sendEmailDto.Subject;

        // 构建邮件体
        var builder = new BodyBuilder
        {
            HtmlBody = sendEmailDto.Body
        };
        // Only an HTML body is set, with no plain-text alternative.
        message.Body = builder.ToMessageBody();

        // 邮件日志数据
        var emailLog = new EmailLog
        {
            UserId = CurrentUserInfo.UserId,
            UserName = CurrentUserInfo.Name,
            From = _emailSettings.SenderEmail,
            To = string.Join(",", sendEmailDto.To),
            Cc = string.Join(",", sendEmailDto.Cc),
            Bcc = string.Join(",", sendEmailDto.Bcc),
            Subject = sendEmailDto.Subject,
            Body = sendEmailDto.Body,
            Status = "发送成功",
            TenantId = CurrentUserInfo.TenantId
        };
        // Address parsing happens before this block, so a malformed address throws out of the
        // method before any log entry is written.
        try
        {
            // 发送邮件
            using var client = new SmtpClient();
            // SslOnConnect starts TLS immediately, so Port must be an implicit-TLS SMTP port such
            // as 465.
            await client.ConnectAsync(_emailSettings.SmtpServer, _emailSettings.Port, MailKit.Security.SecureSocketOptions.SslOnConnect);
            await client.AuthenticateAsync(_emailSettings.Username, _emailSettings.Password);
            var result = await client.SendAsync(message);
            await client.DisconnectAsync(true);
        }
        catch (Exception ex)
        {
            // 修改日志为失败
            emailLog.Status = "发送失败";
            emailLog.ErrorMessage = ex.Message;
        }
        finally
        {
            // 记录日志和存储
            LogHelper.WriteLog(emailLog);
        }
    }

    private IEnumerable<MailboxAddress> ParseAddresses(string addresses)
    {
        // Select is lazy, so MailboxAddress.Parse runs when AddRange enumerates the sequence. It
        // throws on text that is not a valid address.
        return (addresses ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(MailboxAddress.Parse);
    }
}
