using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Application;

/// <summary>
/// 菜单或权限
/// </summary>
public class UpdateUserTenantDataInput
{
    /// <summary>
    /// 用户id
    /// </summary>
    [Required(ErrorMessage = "Id不能为空")]
    public List<long> Ids { get; set; }= new List<long>();

    /// <summary>
    /// 授权租户列表
    /// </summary>
    public List<long> GrantTenantIdList { get; set; }=new List<long>();
}

/// <summary>
/// 菜单或权限
/// </summary>
public class UpdateUserRoleByTenantDataInput
{
    /// <summary>
    /// 用户id
    /// </summary>
    [Required(ErrorMessage = "Id不能为空")]
    public List<long> Ids { get; set; }

    /// <summary>
    /// 授权租户列表
    /// </summary>
    public List<string> GrantRoleIdtTentList { get; set; }
}
