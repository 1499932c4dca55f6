using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;
/// <summary>
/// sql执行池
/// </summary>
public interface IsysExeSqlPoolService
{
    /// <summary>
    /// 创建接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Add(AddsysExeSqlPoolInput input);


    /// <summary>
    /// 移除接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Delete(DeletesysExeSqlPoolInput input);


    /// <summary>
    /// 查看接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<sysExeSqlPoolOutput> Get(QueryesysExeSqlPoolInput input);

    /// <summary>
    /// 列表接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<List<sysExeSqlPoolOutput>> List(sysExeSqlPoolInput input);


    /// <summary>
    /// 分页查询接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<PageResult<sysExeSqlPoolOutput>> Page(sysExeSqlPoolSearch input);


    /// <summary>
    /// 更新接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Update(UpdatesysExeSqlPoolInput input);

    /// <summary>
    /// 获取表信息
    /// </summary>
    /// <param name="tableName"></param>
    /// <returns></returns>
    Task<List<KeyValueOutPut>> GetSaasTableInfo(string tableName);

    /// <summary>
    /// 获取字段信息
    /// </summary>
    /// <param name="tableName"></param>
    /// <returns></returns>
    Task<List<KeyValueOutPut>> GetSaasFieldInfo(string tableName);
}
