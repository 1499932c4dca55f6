using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;
/// <summary>
/// 导入文件规则
/// </summary>
public interface IWYSImportRuleService
{
    /// <summary>
    /// 创建接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Add(AddWYSImportRuleInput input);


    /// <summary>
    /// 移除接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Delete(DeleteWYSImportRuleInput input);


    /// <summary>
    /// 查看接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<WYSImportRuleOutput> Get(QueryeWYSImportRuleInput input);

    /// <summary>
    /// 列表接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<List<WYSImportRuleOutput>> List(WYSImportRuleInput input);


    /// <summary>
    /// 分页查询接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<PageResult<WYSImportRuleOutput>> Page(WYSImportRuleSearch input);


    /// <summary>
    /// 更新接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Update(UpdateWYSImportRuleInput input);
}
