using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application;

/// <summary>
/// 菜单或权限
/// </summary>
public class UpdateUserRoleDataInput : BaseId, IXnInputBase
{
    /// <summary>
    /// 授权功能列表
    /// </summary>
    public List<long> GrantMenuIdList { get; set; }

    /// <summary>
    /// 授权角色列表
    /// </summary>
    public List<long> GrantRoleIdList { get; set; }

    /// <summary>
    /// 授权机构列表
    /// </summary>
    public List<long> GrantOrgIdList { get; set; }

    /// <summary>
    /// 进入程序的租户上下文
    /// </summary>
    public EmpInput SysEmpParam { get; set; } = new EmpInput();
}
