namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 消息服务
    /// </summary>
    public interface IMessageInfo
    {
        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="phone">手机号</param>
        /// <param name="signName">短信签名</param>
        /// <param name="TemplateCode">短信模板ID</param>
        /// <param name="TemplateParam">模板参数</param>
        /// <returns></returns>
        Task<Tuple<bool, string>> SendMsg(string phone, string signName, string TemplateCode, string TemplateParam);
    }
}
