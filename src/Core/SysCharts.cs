namespace Norlavo.SYS.Core;

/// <summary>
/// 图表：数据取自视图 ViewName（列 x、y、val、TenantId）
/// </summary>
public class SysCharts : EntityBase
{
    public string Title { get; set; }

    public string ViewName { get; set; }

    public string ExtendField { get; set; }
}
