namespace Norlavo.SYS.Application;

/// <summary>
/// 工号兼职部门岗位
/// </summary>
public class EmpExtOrgPosOutput
{
}
