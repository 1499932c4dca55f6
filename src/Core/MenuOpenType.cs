namespace Norlavo.SYS.Core;

/// <summary>
/// 菜单打开方式
/// </summary>
public enum MenuOpenType
{
    /// <summary>组件</summary>
    Component = 1,

    /// <summary>内链</summary>
    Inner = 2,
}
