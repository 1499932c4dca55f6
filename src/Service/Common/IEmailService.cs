using System.Threading.Tasks;

namespace Norlavo.SYS.Application.Service.Common;

/// <summary>
/// 邮件服务接口
/// </summary>
public interface IEmailService
{
    /// <summary>
    /// 发送邮件
    /// </summary>
    /// <param name="sendEmailDto">发送邮件参数</param>
    Task SendEmail(SendEmailDto sendEmailDto);
}
