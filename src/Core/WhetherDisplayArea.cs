namespace Norlavo.SYS.Core;

/// <summary>
/// 字段所在区域：M01 主表，S01 明细
/// </summary>
public enum WhetherDisplayArea
{
    M01,
    S01,
}
