namespace Norlavo.SYS.Core;

/// <summary>
/// 员工表：Id 与用户Id 相同（一个用户一条）
/// </summary>
public class SysEmp : EntityTenant
{
    /// <summary>所属机构Id</summary>
    public string OrgId { get; set; }

    /// <summary>所属机构名称</summary>
    public string OrgName { get; set; }
}
