namespace Norlavo.SYS.Core;

/// <summary>
/// 菜单类型
/// </summary>
public enum MenuType
{
    /// <summary>目录</summary>
    Dir = 0,

    /// <summary>菜单</summary>
    Menu = 1,

    /// <summary>按钮</summary>
    Btn = 2,
}
