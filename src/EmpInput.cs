namespace Norlavo.SYS.Application;

/// <summary>
/// 员工信息参数（新增、编辑、导入用户时随用户提交）
/// </summary>
public class EmpInput
{
    /// <summary>员工Id（用户Id）</summary>
    public string Id { get; set; }

    /// <summary>机构Id</summary>
    public string OrgId { get; set; }

    /// <summary>机构名称</summary>
    public string OrgName { get; set; }

    /// <summary>职位名称（导入时）</summary>
    public string PosName { get; set; }

    /// <summary>职位Id</summary>
    public List<long> PosIdList { get; set; } = new List<long>();
}
