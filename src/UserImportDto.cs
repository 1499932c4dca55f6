/*
 * Pairs an Excel import row with its user fields and the caller's user context.
 */
using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core.Util;

namespace Norlavo.SYS.Application;
public class UserImportDto : ExcelImportModel
{
    public UserDto UserDto { get; set; }
    /// <summary>
    /// 进入程序的用户上下文
    /// </summary>
    public EmpInput SysEmpParam { get; set; }
}
