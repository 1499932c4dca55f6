namespace Norlavo.SYS.Core;

/// <summary>
/// 只含 Id 的输入
/// </summary>
public class InputBase
{
    public long Id { get; set; }
}
