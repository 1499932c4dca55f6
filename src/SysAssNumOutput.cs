namespace Norlavo.SYS.Application;

/// <summary>
/// 编码配置
/// </summary>
public class SysAssNumOutput : SysAssNumInput
{
    public long Id { get; set; }
}
