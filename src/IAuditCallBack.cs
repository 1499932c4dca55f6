namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Hook run after an approval; it hands nothing back to the caller.
    /// </summary>
    public interface IAuditCallBack
    {
        /// <summary>
        /// 审批回调
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task AfterAuditCallBack(BaseAuditModel input);
    }
}
