namespace Norlavo.SYS.Application;

/// <summary>
/// 授权角色菜单参数
/// </summary>
public class GrantRoleMenuInput
{
}
