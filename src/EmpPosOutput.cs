namespace Norlavo.SYS.Application;

/// <summary>
/// 工号岗位
/// </summary>
public class EmpPosOutput
{
}
