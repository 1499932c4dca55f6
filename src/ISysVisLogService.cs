using Microsoft.AspNetCore.Mvc;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统访问日志接口
/// </summary>
public interface ISysVisLogService
{
    /// <summary>
    /// 清空访问日志
    /// </summary>
    /// <returns></returns>
    Task ClearVisLog();

    /// <summary>
    /// 获取访问日志分页列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<PageResult<VisLogOutput>> QueryVisLogPageList([FromQuery] VisLogPageInput input);
}
