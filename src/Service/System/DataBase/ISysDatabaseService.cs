namespace Norlavo.SYS.Application.Service.System.DataBase;

/// <summary>
/// 系统数据库相关接口
/// </summary>
public interface ISysDatabaseService
{
    /// <summary>
    /// 获取数据库列表
    /// </summary>
    /// <returns></returns>
    List<object> GetList();

    /// <summary>
    /// 删除数据库字段
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task DeleteColumn(DeleteDbColumnInput input);

    /// <summary>
    /// 修改数据库字段
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task UpdateColumn(UpdateDbColumnInput input);
}
