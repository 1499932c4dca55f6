/*
 * Declares click-word captcha creation and checking, both returning ClickWordCaptchaResult, plus
 * two helpers that build random strings.
 */
namespace Norlavo.SYS.Application
{
    public interface IClickWordCaptcha
    {
        Task<ClickWordCaptchaResult> CheckCode(ClickWordCaptchaInput input);

        /// <summary>
        /// 获取验证码
        /// </summary>
        /// <returns></returns>
        Task<ClickWordCaptchaResult> CreateCaptchaImage(string code, int width, int height, int point = 3);

        /// <summary>
        /// Takes only the code, so unlike CreateCaptchaImage it exposes no width, height or point
        /// count.
        /// </summary>
        Task<ClickWordCaptchaResult> CreateCaptchaImage_Min(string code);

        string RandomCode(int number);

        string GenerateRandom(int length);
    }
}
