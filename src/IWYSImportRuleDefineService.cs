using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;
/// <summary>
/// 业务导入定义
/// </summary>
public interface IWYSImportRuleDefineService
{
    /// <summary>
    /// 创建接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Add(AddWYSImportRuleDefineInput input);


    /// <summary>
    /// 移除接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Delete(DeleteWYSImportRuleDefineInput input);


    /// <summary>
    /// 查看接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<WYSImportRuleDefineOutput> Get(QueryeWYSImportRuleDefineInput input);

    /// <summary>
    /// 列表接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<List<WYSImportRuleDefineOutput>> List(WYSImportRuleDefineInput input);


    /// <summary>
    /// 分页查询接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<PageResult<WYSImportRuleDefineOutput>> Page(WYSImportRuleDefineSearch input);


    /// <summary>
    /// 更新接口
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Update(UpdateWYSImportRuleDefineInput input);

    /// <summary>
    /// Batch form of Update. It takes a list of the same UpdateWYSImportRuleDefineInput that Update
    /// takes, so several rule definitions can be passed in one call instead of calling Update once
    /// for each.
    /// </summary>
    Task BulkUpdate(List<UpdateWYSImportRuleDefineInput> rulelist);
}
