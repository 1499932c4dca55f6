using System.Collections.Generic;

namespace Norlavo.SYS.Application.Service.Common
{
    /// <summary>
    /// 发送邮件参数
    /// </summary>
    public class SendEmailDto
    {
        /// <summary>
        /// 邮件主题
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// 邮件内容
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// 发件人
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// 收件人
        /// </summary>
        public List<string> To { get; set; }

        /// <summary>
        /// 抄送
        /// </summary>
        public List<string> Cc { get; set; }

        /// <summary>
        /// 秘密抄送
        /// </summary>
        public List<string> Bcc { get; set; }
    }
}
