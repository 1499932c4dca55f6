/*
 * Builds the chart data for a menu. It loads the chart rows configured for the menu and pairs each
 * one with its system chart definition. It then queries that definition's view in the current
 * tenant's database, filtered by tenant, by storage where the view needs it, by caller-supplied
 * equality conditions and by a row limit. Bar, line and pie charts fill a fixed JSON option
 * template with the query rows and serialize it into Option; any other view type returns the raw
 * rows as JSON. The option classes below only round-trip those templates, so their lowercase
 * property names become the JSON keys.
 */
using Furion;
using Furion.DatabaseAccessor;
using Furion.DatabaseAccessor.Extensions;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Norlavo.SYS.Core;
using Norlavo.SYS.WMS.Application.SaaS;

namespace Norlavo.SYS.Application;
[ApiDescriptionSettings("SaaS", Name = "图表接口", Order = 100)]
[Route("api/Chart")]
public class ChartService : IChartService, IDynamicApiController, ITransient, IPrivateDependency
{

    /// <summary>
    /// The two repositories read different database contexts: definitions come through the default
    /// context, and the per-menu chart rows come through SaasDbContextLocator.
    /// </summary>
    private readonly IRepository<SysCharts> _sysChartsRep;

    private readonly IRepository<BasicCharts, SaasDbContextLocator> _basicChartsRep;
    private readonly ISysTenantService _sysTenantService;
    public ChartService(IRepository<SysCharts> sysChartsRep, IRepository<BasicCharts, SaasDbContextLocator> basicChartsRep, ISysTenantService sysTenantService)
    {
        _sysChartsRep = sysChartsRep;
        _basicChartsRep = basicChartsRep;
        _sysTenantService = sysTenantService;
    }

    // Action必须加入HttpPost，否则不成功不会生成路由
    [HttpPost("chartData")]
    public async Task<List<BasicChartsDto>> ChartData([FromBody] HelperInput input)
    {
        // The language always ends as a bare word, with "ch" as the default: an empty value, the
        // aliases cn, zh and zn, and any value with non-word characters all become "ch". It is
        // later appended to the view name, so "en" turns view v_sales into v_sales_en, while "ch"
        // keeps v_sales.
        if (string.IsNullOrEmpty(input.Language)) input.Language = "ch";
        if (input.Language == "cn" || input.Language == "zh" || input.Language == "zn") input.Language = "ch";
        if (!Regex.IsMatch(input.Language, @"^\w+$")) input.Language = "ch";
        // With no configured provider MySql is assumed. Oracle binds parameters with a colon
        // prefix and the others use @; the where conditions below are built with this prefix.
        var _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
        var paramPrefix = _dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase) ? ":" : "@";
        // Chart rows are read without change tracking and mapped to DTOs. A menu with no chart
        // rows is an error, not an empty result.
        var chartlst = _basicChartsRep.DetachedEntities.Where(a => a.MenuId == input.MenuId).ToList().Adapt<List<BasicChartsDto>>();

        if (chartlst.Count() == 0)
            throw Furion.FriendlyException.Oops.Oh("未找到配置信息");

        // All definitions are fetched in one query by distinct ChartId and then matched in memory
        // for each chart.
        var chartids = chartlst.Select(p => p.ChartId).Distinct().ToList();
        var syschartlst = _sysChartsRep.DetachedEntities.Where(p => chartids.Contains(p.Id)).ToList();
        foreach (var chart in chartlst)
        {
            // A chart whose definition is missing or has no view name is returned as mapped,
            // without a query result.
            var syschart = syschartlst.FirstOrDefault(p => p.Id == chart.ChartId);
            if (syschart == null) continue;

            if (string.IsNullOrEmpty(syschart.ViewName))
                continue;

            chart.Title = syschart.Title;
            // The tenant is looked up again for every chart. A public tenant reads the shared
            // database named by DbSet:PublicDb; any other tenant reads DbSet:SaaSPrefix followed
            // by its ShortCode, so prefix saas_ and code abc give saas_abc.
            var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);
            var dbName = curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;
            // The tenant filter is always the first condition, so every later clause starts with "
            // and". FixTableName qualifies the view with the database in the provider's syntax.
            var dbsql = $"select * from {SaaSHelper.FixTableName(_dbProviderType, dbName, syschart.ViewName + (input.Language == "ch" || string.IsNullOrEmpty(input.Language) ? "" : "_" + input.Language))} where TenantId=" + curtenant.Id.ToString();

            // Views whose name ends in _storage are further limited to the current user's CkId.
            if (syschart.ViewName.EndsWith("_storage"))
                dbsql += " and storageid='" + CurrentUserInfo.CkId.ToString() + "'";

            // Each accepted where entry becomes a bound parameter named w0, w1 and so on, counted
            // from the entries already accepted. Keys that are not made of word characters and
            // dots are dropped silently: {status:1, "a b":2} adds only " and status=@w0".
            var whereParams = new Dictionary<string, object>();
            if (input.where != null)
            {
                foreach (var item in input.where)
                {
                    if (!Regex.IsMatch(item.Key ?? "", @"^[\w.]+$")) continue;
                    var paramName = "w" + whereParams.Count;
                    dbsql += $" and {item.Key}={paramPrefix}{paramName}";
                    whereParams.Add(paramName, item.Value);
                }
            }

            // Zero means no limit; any other value is appended as a limit clause at the end of the
            // query.
            if (input.Rows != 0) dbsql += " limit " + input.Rows;

            // ViewType 1 is drawn as a line and 2 as a bar, as the series type shows. Each row
            // supplies the category x, the series name y and the amount val.
            if (chart.ViewType == 1 || chart.ViewType == 2)//bar,line
            {
                List<ChartDataModel> dblst = await dbsql.SqlQueriesAsync<ChartDataModel>(whereParams);

                // The template fixes the title, tooltip, toolbox and rotated category axis. Only
                // the axis labels, legend and series are filled in below.
                var option = JsonConvert.DeserializeObject<Chart_LineBar>("{title:{text:'',subtext:''},tooltip:{trigger:'axis'},legend:{data:[]},toolbox:{show:true,feature:{mark:{show:true},dataView:{show:true,readOnly:false},magicType:{show:true,type:['line','bar']},restore:{show:true},saveAsImage:{show:true}}},calculable:true,xAxis:[{type:'category',axisLabel: {rotate:40},data:[]}],yAxis:[{type:'value'}],series:[]}");

                // Categories and series names keep the order in which they first appear in the
                // rows.
                var xaxis = dblst.Select(p => p.x).Distinct().ToList();
                var yaxis = dblst.Select(p => p.y).Distinct().ToList();//数量,体积

                var tflag = ".";
                // For _day views the categories are replaced by the last seven days, oldest first,
                // labelled MM.dd. Rows are matched with "." swapped for "-", so label MM.dd finds
                // row x MM-dd. Other views keep "." as tflag, which leaves x unchanged.
                if (syschart.ViewName.EndsWith("_day"))
                {
                    tflag = "-";
                    xaxis = new List<string>();
                    for (int i = 6; i >= 0; i--)
                    {
                        xaxis.Add(DateTime.Now.AddDays(-i).ToString("MM.dd"));
                    }
                    option.xAxis[0].data = xaxis.ToArray();
                }
                else
                {
                    option.xAxis[0].data = xaxis.ToArray();
                }

                option.legend.data = yaxis.ToArray();

                List<ChartSeries> lstseries = new List<ChartSeries>();
                // There is one series per distinct y, with one value per category in axis order. A
                // missing x and y pair counts as 0, so every series has exactly as many points as
                // the axis has labels.
                foreach (var y in yaxis)
                {
                    List<decimal> lstdata = new List<decimal>();
                    foreach (var x in xaxis)
                    {
                        lstdata.Add(dblst.FirstOrDefault(p => p.x == x.Replace(".", tflag) && p.y == y)?.val ?? 0);
                    }

                    ChartSeries series = new ChartSeries();
                    series.name = y;
                    series.type = chart.ViewType == 1 ? "line" : "bar";
                    series.data = lstdata.ToArray();
                    lstseries.Add(series);
                }
                option.series = lstseries.ToArray();
                chart.Option = JsonConvert.SerializeObject(option);
            }
            else if (chart.ViewType == 3)//pie
            {
                List<ChartDataModel> dblst = await dbsql.SqlQueriesAsync<ChartDataModel>(whereParams);

                // Pie template: a vertical legend on the left and a toolbox that can switch to a
                // funnel; only the legend and series are filled in.
                var option = JsonConvert.DeserializeObject<Chart_Pie>("{title:{text:'',subtext:'',x:'center'},tooltip:{trigger:'item',formatter:'{a} <br/>{b} : {c} ({d}%)'},legend:{orient:'vertical',x:'left',data:[]},toolbox:{show:true,feature:{mark:{show:true},dataView:{show:true,readOnly:false},magicType:{show:true,type:['pie','funnel'],option:{funnel:{x:'25%',width:'50%',funnelAlign:'left',max:1548}}},restore:{show:true},saveAsImage:{show:true}}},calculable:true,series:[]}");

                var xaxis = dblst.Select(p => p.x).Distinct().ToList();
                var yaxis = dblst.Select(p => p.y).Distinct().ToList();//数量,体积

                // Unlike bar and line charts, the legend here lists the categories (x), not the
                // series names.
                option.legend.data = xaxis.ToArray();

                List<ChartPieSeries> lstseries = new List<ChartPieSeries>();
                foreach (var y in yaxis)
                {
                    List<SeriesData> lstdata = new List<SeriesData>();
                    foreach (var x in xaxis)
                    {
                        // A missing x and y pair still adds a slice with value 0, but its name is
                        // null because the name comes from the matched row.
                        var vx = dblst.FirstOrDefault(p => p.x == x && p.y == y);
                        lstdata.Add(new() { value = vx?.val ?? 0, name = vx?.x });
                    }

                    ChartPieSeries series = new ChartPieSeries();
                    series.name = y;
                    series.type = "pie";
                    series.radius = "55%";
                    // Every series gets the same radius and center, and center splits into the two
                    // strings "50%" and "60%".
                    series.center = "50%,60%".Split(',');
                    series.data = lstdata.ToArray();
                    lstseries.Add(series);
                }
                option.series = lstseries.ToArray();
                chart.Option = JsonConvert.SerializeObject(option);
            }
            else
            {
                // Any other view type copies the definition's ExtendField and returns the query
                // rows serialized as-is, with no template.
                chart.ExtendField = syschart.ExtendField;
                var dblst = await dbsql.SqlQueriesAsync(whereParams);
                chart.Option = JsonConvert.SerializeObject(dblst);
            }

        }
        // Charts come back in the order the chart query returned them, including the ones skipped
        // above.
        return chartlst;

    }
}

/// <summary>
/// One response item per configured chart. Option receives the serialized template for view types 1
/// to 3 and the raw rows for any other type.
/// </summary>
public class BasicChartsDto
{
    public long ChartId { get; set; }

    public string Title { get; set; }
    /// <summary>
    /// 视图类型
    /// </summary>
    public int ViewType { get; set; }
    /// <summary>
    /// 顺序
    /// </summary>
    public int Sort { get; set; }
    /// <summary>
    /// 配置
    /// </summary>
    public string Option { get; set; }
    public string ExtendField { get; set; } = null;
}


/// <summary>
/// One query row for bar, line and pie charts: x is the category, y the series name and val the
/// amount.
/// </summary>
public class ChartDataModel
{
    public string x { get; set; }
    public string y { get; set; }
    public decimal val { get; set; }
}

/// <summary>
/// Target for the bar and line template. Any template key without a property here would be lost in
/// the deserialize-and-serialize round trip.
/// </summary>
public class Chart_LineBar
{
    public ChartTitle title { get; set; }
    public ChartTrigger tooltip { get; set; }
    public ChartData legend { get; set; }
    public ChartToolbox toolbox { get; set; }
    public bool calculable { get; set; }

    public ChartxAxis[] xAxis { get; set; }
    public ChartAxis[] yAxis { get; set; }
    public ChartSeries[] series { get; set; }
}

public class ChartSeries
{
    public string name { get; set; }
    public string type { get; set; }
    public decimal[] data { get; set; }



}
/// <summary>
/// Category axis: adds the label list and rotation to the shared axis type, which the value axis
/// uses on its own.
/// </summary>
public class ChartxAxis : ChartAxis
{
    public string[] data { get; set; }
    public AxisLabel axisLabel { get; set; }

}
public class AxisLabel
{
    public int rotate { get; set; }
}

public class ChartAxis
{
    public string type { get; set; }
}

public class ChartTitle
{
    public string text { get; set; }
    public string subtext { get; set; }
}

public class ChartTrigger
{
    public string trigger { get; set; }
}

public class ChartData
{
    public string[] data { get; set; }
}

public class ChartToolbox : ChartShow
{
    public ToolboxFeature feature { get; set; }
}

public class ToolboxFeature
{
    public ChartShow mark { get; set; }
    public ToolboxDataView dataView { get; set; }
    public ToolboxMagicType magicType { get; set; }
    public ChartShow restore { get; set; }
    public ChartShow saveAsImage { get; set; }

}

public class ToolboxDataView : ChartShow
{
    public bool readOnly { get; set; }
}

public class ToolboxMagicType : ChartShow
{
    public string[] type { get; set; }

    public ToolboxOption option { get; set; }
}

public class ToolboxOption
{
    public ToolboxFunnel funnel { get; set; }
}
public class ToolboxFunnel
{
    public string x { get; set; }
    public string width { get; set; }
    public string funnelAlign { get; set; }
    public int max { get; set; }
}

/// <summary>
/// Shared show flag inherited by the toolbox and by its feature entries.
/// </summary>
public class ChartShow
{
    public bool show { get; set; }
}

public class Chart_Pie
{
    public ChartPieTitle title { get; set; }
    public ChartPieTrigger tooltip { get; set; }
    public ChartPieLegend legend { get; set; }
    public ChartToolbox toolbox { get; set; }
    public bool calculable { get; set; }
    public ChartPieSeries[] series { get; set; }

}
/// <summary>
/// Pie legend: adds orientation and horizontal position to the plain data list.
/// </summary>
public class ChartPieLegend : ChartData
{
    public string orient { get; set; }
    public string x { get; set; }

}

public class ChartPieTitle
{
    public string text { get; set; }
    public string subtext { get; set; }
    public string x { get; set; }
}

public class ChartPieTrigger : ChartTrigger
{
    public string formatter { get; set; }
}

public class ChartPieSeries
{
    public string name { get; set; }
    public string type { get; set; }
    public string radius { get; set; }
    public string[] center { get; set; }
    public SeriesData[] data { get; set; }
}

/// <summary>
/// One pie slice; its value falls back to 0 when no row matched.
/// </summary>
public class SeriesData
{
    public string name { get; set; }
    public decimal value { get; set; }
}
