namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 客户端
    /// </summary>
    public interface IChatClient
    {
        /// <summary>
        /// 强制离线
        /// </summary>
        /// <returns></returns>
        Task ForceExist();
        /// <summary>
        /// Kept apart from ForceExist so the client can tell a single-login kick-out from a plain
        /// one.
        /// </summary>
        Task SingleLoginForceExist();

        /// <summary>
        /// 接收消息
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        Task ReceiveMessage(object context);
    }
}
