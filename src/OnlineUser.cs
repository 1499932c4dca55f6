namespace Norlavo.SYS.Application;

/// <summary>
/// 在线用户连接
/// </summary>
public class OnlineUser
{
}
