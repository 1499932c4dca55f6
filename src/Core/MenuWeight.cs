namespace Norlavo.SYS.Core;

/// <summary>
/// 菜单权重
/// </summary>
public enum MenuWeight
{
    /// <summary>后台菜单</summary>
    Console = 1,

    /// <summary>业务菜单</summary>
    Micro = 2,
}
