namespace Norlavo.SYS.Application;

/// <summary>
/// 授权角色数据范围参数
/// </summary>
public class GrantRoleDataInput
{
}
