using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application;

/// <summary>
/// 删除用户
/// </summary>
public class DeleteUserInput : BaseId
{
    /// <summary>
    /// 进入程序的用户上下文
    /// </summary>
    public EmpInput SysEmpParam { get; set; } = new EmpInput();
}
