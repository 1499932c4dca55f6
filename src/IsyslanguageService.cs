using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;
/// <summary>
/// 多语种表
/// </summary>
public interface IsyslanguageService
{
    /// <summary>
    /// 创建接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Add(AddsyslanguageInput input);


    /// <summary>
    /// 移除接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Delete(DeletesyslanguageInput input);


    /// <summary>
    /// 查看接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<syslanguageOutput> Get(QueryesyslanguageInput input);

    /// <summary>
    /// 列表接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<object> List(syslanguageInput input);


    /// <summary>
    /// 分页查询接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<PageResult<syslanguageOutput>> Page(syslanguageSearch input);


    /// <summary>
    /// 更新接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Update(UpdatesyslanguageInput input);
}
