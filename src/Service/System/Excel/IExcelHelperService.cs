using NPOI.SS.UserModel;
using Norlavo.SYS.Core.Util;


namespace Norlavo.SYS.Application.Service.System.Excel;

/// <summary>
/// Excel助手相关服务
/// </summary>
public interface IExcelHelperService
{
    /// <summary>
    /// 反射获取excel内容，转换成特定实体
    /// </summary>
    /// <param name="id"></param>
    /// <param name="sheet"></param>
    /// <returns></returns>
    Task<List<T>> GetImportModels<T>(long id, ISheet sheet) where T : ExcelImportModel;
}
