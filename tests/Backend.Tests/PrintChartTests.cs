/*
 * Tests printing and chart data. A helper builds a dynamic form with printing switched on and a
 * paged HTML template. The print test saves a record into that form, renders it, and then checks
 * the two label jobs sent to a local HttpListener acting as the print server. The chart test
 * creates a table used as a chart's view, registers bar and pie charts on a menu id, and checks
 * the generated option JSON after filtering by tenant and a where clause.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Norlavo.SYS.Core;

namespace Backend.Tests;

[Collection("backend")]
public class PrintChartTests
{
    private readonly BackendFactory _factory;

    public PrintChartTests(BackendFactory factory) => _factory = factory;

    /// <summary>A form with printing switched on, a date field and a print template paging one detail row a page.</summary>
    private static async Task<long> PrintFormAsync(HttpClient client)
    {
        // The two fields in area M01 form the main record and sku in area S01 forms the detail
        // rows. The template's placeholders name fields by their column comments.
        var form = await client.PostJsonAsync("api/BasicTable/add", new
        {
            tableInfo = new { tableName = "打印" + Guid.NewGuid().ToString("N")[..8], tableType = 1 },
            fieldList = new object[]
            {
                new { columnName = "title", columnComment = "标题", effectType = "input", whetherDisplayArea = "M01", whetherExtendField = "N" },
                new { columnName = "day", columnComment = "日期", effectType = "date", whetherDisplayArea = "M01", whetherExtendField = "N" },
                new { columnName = "sku", columnComment = "物料", effectType = "input", whetherDisplayArea = "S01", whetherExtendField = "N" },
            },
        });
        var tid = (long)form["data"];
        var info = (JObject)await client.PostJsonAsync("api/sysCodeGenerateConfig/CodeInfo", new { mId = tid });
        // Printing is switched on by editing the form's generated code config, with its code list
        // emptied before saving.
        info["codeModel"]["isOpenPrint"] = true;
        info["codelist"] = new JArray();
        await client.PostJsonAsync("api/sysCodeGenerateConfig/edit", info);
        // extendField sets one detail row per page and a zero top margin, and the row with id
        // bodytr is the one the detail values fill.
        await client.PostJsonAsync("api/Print/update", new
        {
            data = new { id = 0, menuId = tid, extendField = "{\"pagerows\":\"1\",\"margintop\":\"0\"}",
                html = "<p>【标题】|【日期】|【当前用户】</p><table><thead><tr><th>物料</th></tr></thead><tbody><tr id=\"bodytr\"><td>【物料】</td></tr></tbody></table>" },
        });
        return tid;
    }

    [Fact]
    public async Task A_record_prints_into_its_template_with_pages_and_labels_go_to_the_print_server()
    {
        var client = await _factory.LoginAsync();
        var tid = await PrintFormAsync(client);
        Assert.Equal(tid, (long)(await client.PostJsonAsync("api/Print/detail", new { id = tid }))["menuId"]);
        // An empty id makes up insert a new record. The first detail holds markup so the test can
        // check HTML encoding.
        var id = (long)(await client.PostJsonAsync("api/DynamicTable/up", new { tid, data = new { id = "", title = "单一", day = "2026-05-01" }, details = new[] { new { sku = "<b>A</b>" }, new { sku = "B" } } }))["data"];

        // With one row per page and two details, the print has two pages, each labelled with its
        // number and the total. The detail markup comes out HTML-encoded.
        var html = (string)await client.PostJsonAsync("api/Print/printData", new { menuId = tid, id });
        Assert.Contains("<p>单一|2026-05-01|superadmin</p>", html);
        Assert.Contains("第1页，共2页", html);
        Assert.Contains("第2页，共2页", html);
        Assert.Contains("<td>&lt;b&gt;A&lt;/b&gt;</td>", html);
        Assert.Equal("处理完成", (string)await client.PostJsonAsync("api/Print/printList", new { menuId = tid, id }));
        // A missing record comes back as an ordinary result string, not an error.
        Assert.Equal("Error：未找到对应数据", (string)await client.PostJsonAsync("api/Print/printData", new { menuId = tid, id = 1 }));
        var template = await client.PostJsonAsync("api/Print/detail", new { id = tid });
        // A template saved without extendField and without a detail table prints only the filled
        // header, with no page wrapping.
        await client.PostJsonAsync("api/Print/update", new { data = new { id = (long)template["id"], menuId = tid, html = "<p>【标题】</p>" } });
        Assert.Equal("<p>单一</p>", (string)await client.PostJsonAsync("api/Print/printData", new { menuId = tid, id }));

        // A local HttpListener on a free port acts as the print server, and the print URL setting
        // is pointed at it.
        var port = BackendFactory.FreePort();
        using var server = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        server.Start();
        Furion.App.Configuration["WmsHttp:PrintUrl"] = $"http://127.0.0.1:{port}/print";
        // The listener accepts exactly two requests, parses each body as JSON and answers 200, so
        // both print calls below can complete. printBar is awaited first, so its job is the first
        // in the list.
        var received = Task.Run(async () =>
        {
            var jobs = new List<JObject>();
            for (var i = 0; i < 2; i++)
            {
                var context = await server.GetContextAsync();
                jobs.Add(JObject.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync()));
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
            return jobs;
        });
        await client.PostJsonAsync("api/Print/printBar", new { tid, id });
        await client.PostJsonAsync("api/Print/BarTenderPrint", new { printerCode = "P1", template = "T1", printUser = "u", data = new[] { new { a = 1 } } });
        var jobs = await received;
        // The printBar job carries its payload as a JSON string in the Json field. The record's
        // title is in its first data row.
        Assert.Equal("单一", (string)JObject.Parse((string)jobs[0]["Json"])["PrintData"]["Data"][0]["title"]);
        // The BarTender job's file name starts with the printer code, the template with .btw, and
        // the print user, joined by underscores.
        Assert.StartsWith("P1_T1.btw_u", (string)jobs[1]["FileName"]);
        Assert.Equal("数据不存在", await client.PostErrorAsync("api/Print/printBar", new { tid, id = 1 }));
    }

    [Fact]
    public async Task Chart_data_builds_line_bar_and_pie_options_from_the_view()
    {
        var client = await _factory.LoginAsync();
        // The logged-in user's tenant is read so that the seeded rows belong to it.
        var tenant = (long)(await client.GetJsonAsync("api/Auth/GetLoginUser"))["tenantId"];
        var view = "v_" + Guid.NewGuid().ToString("N")[..8];
        var menu = Yitter.IdGenerator.YitIdHelper.NextId();
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            // The new table serves as the chart's view. x gives the categories, y the series and
            // val the values, while TenantId and region are available for filtering.
            await db.Database.ExecuteSqlRawAsync($"CREATE TABLE {view} (x VARCHAR(10), y VARCHAR(10), val DECIMAL(10,2), TenantId BIGINT, region VARCHAR(5))");
            // Three of the five rows belong to this tenant with region N. One row has region S and
            // one belongs to tenant 1, and both must be left out.
            await db.Database.ExecuteSqlRawAsync($"INSERT INTO {view} VALUES ('1月','收入',10,{{0}},'N'),('2月','收入',20,{{0}},'N'),('1月','支出',5,{{0}},'N'),('1月','收入',7,{{0}},'S'),('1月','收入',99,1,'N')", tenant);
            var chart = new SysCharts { Title = "收支", ViewName = view };
            db.Add(chart);
            await db.SaveChangesAsync();
            // Registers the chart twice on the menu, as view type 2 (read as the bar) and view
            // type 3 (the pie).
            db.AddRange(new BasicCharts { MenuId = menu, ChartId = chart.Id, ViewType = 2, Sort = 1, TenantId = tenant }, new BasicCharts { MenuId = menu, ChartId = chart.Id, ViewType = 3, Sort = 2, TenantId = tenant });
            await db.SaveChangesAsync();
        }
        // The region condition applies, and a key that is not a plain column name is ignored
        // instead of failing.
        var charts = await client.PostJsonAsync("api/Chart/chartData", new { menuId = menu, where = new Dictionary<string, string> { ["region"] = "N", ["bad key"] = "x" } });
        var bar = JObject.Parse((string)charts.Single(c => (int)c["viewType"] == 2)["option"]);
        Assert.Equal(new[] { "1月", "2月" }, bar["xAxis"][0]["data"].Select(x => (string)x));
        Assert.Equal(new[] { "收入", "支出" }, bar["legend"]["data"].Select(x => (string)x));
        // Only this tenant's N rows reach the series, so 7 and 99 do not appear.
        Assert.Equal(new[] { 10m, 20m }, bar["series"].Single(s => (string)s["name"] == "收入")["data"].Select(v => (decimal)v));
        var pie = JObject.Parse((string)charts.Single(c => (int)c["viewType"] == 3)["option"]);
        Assert.Equal("pie", (string)pie["series"][0]["type"]);
        Assert.Equal("收支", (string)charts[0]["title"]);
        // A menu with no charts is refused.
        Assert.Equal("未找到配置信息", await client.PostErrorAsync("api/Chart/chartData", new { menuId = 1 }));
    }
}
