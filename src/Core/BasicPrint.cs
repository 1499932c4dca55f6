namespace Norlavo.SYS.Core;

/// <summary>
/// 表单的打印模板：HTML 中的【列说明】由记录填入；ExtendField 为 JSON（pagerows、margintop）
/// </summary>
public class BasicPrint : EntityTenant
{
    public long MenuId { get; set; }

    public string HTML { get; set; }

    public string ExtendField { get; set; }
}
