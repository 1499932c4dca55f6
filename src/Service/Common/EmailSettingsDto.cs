/*
 * Holds the SMTP server, port, sender identity and login values that EmailService binds from the
 * EmailSettings configuration section.
 */
namespace Norlavo.SYS.Application.Service.Common
{
    public class EmailSettingsDto
    {
        public string SmtpServer { get; set; }
        public int Port { get; set; }
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
