/*
 * Declares synchronous captcha creation and checking, both returning ClickWordCaptchaResult.
 */
namespace Norlavo.SYS.Application
{
    public interface IGeneralCaptcha
    {
        ClickWordCaptchaResult CreateCaptchaImage(int length = 4);

        ClickWordCaptchaResult CheckCode(GeneralCaptchaInput input);
    }
}
