namespace Norlavo.SYS.Core;

/// <summary>
/// 是否（以 "Y"、"N" 存储）
/// </summary>
public enum YesOrNot
{
    Y,
    N,
}
