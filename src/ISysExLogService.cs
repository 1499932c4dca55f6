using Microsoft.AspNetCore.Mvc;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 前端异常日志记录服务接口
    /// </summary>
    public interface ISysExLogService
    {
        /// <summary>
        /// 查询异常日志分页列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<PageResult<ExLogOutput>> QueryExLogPageList([FromQuery] ExLogPageInput input);

        /// <summary>
        /// 清空系统前端异常日志
        /// </summary>
        /// <returns></returns>
        Task ClearExLog();
    }
}
