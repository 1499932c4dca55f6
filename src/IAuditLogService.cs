namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 审计日志服务
    ///注入此接口调用 LogAsync 日志会自动写入系统中
    /// </summary>
    public interface IAuditLogService
    {
        /// <summary>
        /// 保存日志
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task LogAsync(AuditLogInput input);

        /// <summary>
        /// Generic counterpart of LogAsync, taking an AuditLogDto typed by T.
        /// </summary>
        Task SaveLogAsync<T>(AuditLogDto<T> input);
    }
}
