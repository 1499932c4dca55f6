/*
 * One imported sheet row, carrying the language record read from it.
 */
using NPOI.SS.UserModel;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Util;

namespace Norlavo.SYS.Application;

public class SysLanguageImportModel : ExcelImportModel
{
    public syslanguageDto SyslanguageDto { get; set; }
}
