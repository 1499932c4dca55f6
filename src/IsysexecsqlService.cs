using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;
/// <summary>
/// 执行的sql
/// </summary>
public interface IsysexecsqlService
{
    /// <summary>
    /// 创建接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Add(AddsysexecsqlInput input);


    /// <summary>
    /// 移除接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Delete(DeletesysexecsqlInput input);


    /// <summary>
    /// 查看接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<sysexecsqlOutput> Get(QueryesysexecsqlInput input);

    /// <summary>
    /// 列表接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<List<sysexecsqlOutput>> List(sysexecsqlInput input);


    /// <summary>
    /// 分页查询接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<PageResult<sysexecsqlOutput>> Page(sysexecsqlSearch input);


    /// <summary>
    /// 更新接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Update(UpdatesysexecsqlInput input);
    /// <summary>
    /// threadpool sql执行通道
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task execSql(bizexecsqlInput input);
    /// <summary>
    /// 动态执行sql
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task dynamicExecSql(bizexecsqlInput input);
}
