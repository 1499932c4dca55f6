using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Application;

/// <summary>
/// SysEmpParam defaults to a new EmpInput, so it is not null unless set.
/// </summary>
public class CheckUserDataInput
{
    /// <summary>
    /// 进入程序的用户上下文
    /// </summary>
    public EmpInput SysEmpParam { get; set; } = new EmpInput();
}
