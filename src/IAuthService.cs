using Microsoft.AspNetCore.Mvc;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Login, logout, token user lookup and the captcha calls used around login.
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// Creates a click-word captcha; the answer is checked with VerificationCode.
        /// </summary>
        Task<ClickWordCaptchaResult> GetCaptcha();

        /// <summary>
        /// 校验验证码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<ClickWordCaptchaResult> VerificationCode(ClickWordCaptchaInput input);

        /// <summary>
        /// Tells the client whether the captcha is switched on.
        /// </summary>
        Task<bool> GetCaptchaOpen();

        /// <summary>
        ///用户登录接口,会返回TOKEN和用户信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<dynamic> LoginAsync([FromBody] LoginInput input);

        /// <summary>
        ///获取token解析后的用户数据
        /// </summary>
        /// <returns></returns>
        Task<LoginOutput> GetLoginUserAsync();

        /// <summary>
        /// 用户退出接口
        /// </summary>
        /// <returns></returns>
        Task LogoutAsync();
    }
}
