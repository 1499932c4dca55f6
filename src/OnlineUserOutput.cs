namespace Norlavo.SYS.Application;

/// <summary>
/// 在线用户
/// </summary>
public class OnlineUserOutput
{
}
