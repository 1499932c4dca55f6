/*
 * Period after which a serial restarts; None (0) means it never resets.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 流水号重置周期
/// </summary>
public enum SerialResetType
{
    None = 0,
    Year = 1,
    Month = 2,
    Day = 3,
    Hour = 4,
    Week = 5,
}
