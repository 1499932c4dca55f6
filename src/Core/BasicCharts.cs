namespace Norlavo.SYS.Core;

/// <summary>
/// 菜单上的图表：ViewType 1 折线、2 柱状、3 饼图，其它为原始数据
/// </summary>
public class BasicCharts : EntityTenant
{
    public long MenuId { get; set; }

    public long ChartId { get; set; }

    public int ViewType { get; set; }

    public int Sort { get; set; }
}
