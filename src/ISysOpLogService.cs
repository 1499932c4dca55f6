using Microsoft.AspNetCore.Mvc;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统操作日志接口
/// </summary>
public interface ISysOpLogService
{
    /// <summary>
    /// 清空操作日志
    /// </summary>
    /// <returns></returns>
    Task ClearOpLog();

    /// <summary>
    /// 获取操作日志分页列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<PageResult<OpLogOutput>> QueryOpLogPageList([FromQuery] OpLogPageInput input);
}
