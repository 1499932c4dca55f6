/*
 * Holds a user profile taken from a third-party sign-in; no validation attributes are applied to
 * it.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 第三方授权登录的用户资料
/// </summary>
public class AuthUserInput
{
    public string Username { get; set; }

    public string Nickname { get; set; }

    public string Email { get; set; }

    public int Gender { get; set; }
}
