namespace Norlavo.SYS.Core.Util;

/// <summary>
/// Excel 导入模型的基类：属性为各表的 DTO，由 ExcelImportHelper.SheetToSetModels 按导入规则填入
/// </summary>
public abstract class ExcelImportModel
{
}
