/*
 * Integration tests for spreadsheet import and export of dynamic forms. ImportFormAsync creates a
 * dictionary in the logged-in user's tenant and a form that uses it. Given a popup source form, it
 * instead builds fields that write values back from that form. PostFileAsync uploads a workbook
 * together with the form id, and Headers reads the first row of a returned template. Import is
 * checked for previews, dictionary mapping, grouping of rows into masters and the messages for bad
 * rows. Export is checked by opening the returned workbook with NPOI.
 */
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Norlavo.SYS.Core;

namespace Backend.Tests;

[Collection("backend")]
public class ImportExportTests
{
    private readonly BackendFactory _factory;

    public ImportExportTests(BackendFactory factory) => _factory = factory;

    /// <summary>
    /// Every field from this helper is queryable and flagged whetherAddTable. dict links a select
    /// field to a dictionary type by code.
    /// </summary>
    private static object Field(string name, string comment, string effect, string area = "M01", string required = "N", string extendField = null, string dict = null, string extend = "N")
        => new { columnName = name, columnComment = comment, effectType = effect, whetherDisplayArea = area, whetherExtendField = extend, whetherRequired = required, whetherAddTable = "Y", queryWhether = "Y", extendField, dictTypeCode = dict };

    /// <summary>
    /// A form with a unique required title, a dictionary field, an amount and a detail table; its dictionary holds 高 (H) and 低 (L).
    /// With a popup form: a title that is not unique, the dictionary field with its extend name field, an extend remark,
    /// a popup field writing back from that form, and a detail table with a popup field.
    /// </summary>
    private async Task<long> ImportFormAsync(HttpClient client, long? popup = null)
    {
        var dict = "lv" + Guid.NewGuid().ToString("N")[..8];
        // The dictionary rows must carry the logged-in user's tenant so the import can find them.
        var tenant = (long)(await client.GetJsonAsync("api/Auth/GetLoginUser"))["tenantId"];
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            var type = new SysDictType { Name = "等级", Code = dict, TenantId = tenant };
            db.Add(type);
            // Saving the type first gives it an Id, which the two data rows need as TypeId.
            await db.SaveChangesAsync();
            db.AddRange(new SysDictData { TypeId = type.Id, Value = "高", Code = "H", TenantId = tenant }, new SysDictData { TypeId = type.Id, Value = "低", Code = "L", TenantId = tenant });
            await db.SaveChangesAsync();
        }
        var form = await client.PostJsonAsync("api/BasicTable/add", new
        {
            tableInfo = new { tableName = "导入" + Guid.NewGuid().ToString("N")[..8], tableType = 1 },
            fieldList = popup == null ? new[]
            {
                Field("title", "标题", "input", required: "Y", extendField: "{\"unique\":1}"), Field("level", "等级", "select", dict: dict), Field("amount", "金额", "decimal"),
                Field("sku", "物料", "input", "S01", "Y"), Field("qty", "数量", "integer", "S01"),
            } : new[]
            {
                Field("title", "标题", "input"), Field("level", "等级", "select", dict: dict), Field("level_Name", "等级名", "input", extend: "Y"), Field("remark", "备注", "input", extend: "Y"),
                Field("pick", "选择", "tc", extendField: "{\"ChooseId\":" + popup + ",\"WriteBack\":[{\"From\":\"title\",\"To\":\"pick\"},{\"From\":\"title\",\"To\":\"spick\"}]}"), Field("sku", "物料", "input", "S01"),
                Field("spick", "明细选择", "tc", "S01", extendField: "{\"ChooseId\":" + popup + ",\"WriteBack\":[{\"From\":\"title\",\"To\":\"spick\"},{\"From\":\"CreatedUserName\",\"To\":\"sku\"}]}"),
            },
        });
        return (long)form["data"];
    }

    /// <summary>
    /// The server reads the form id from the MenuId part and the workbook from the FileData part.
    /// </summary>
    private static async Task<HttpResponseMessage> PostFileAsync(HttpClient client, string url, long menuId, byte[] file)
        => await client.PostAsync(url, new MultipartFormDataContent
        {
            { new StringContent(menuId.ToString()), "MenuId" },
            { new ByteArrayContent(file) { Headers = { ContentType = new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet") } }, "FileData", "data.xlsx" },
        });

    /// <summary>
    /// Returns the cell texts of the first row of the first sheet.
    /// </summary>
    private static List<string> Headers(byte[] xlsx) => new XSSFWorkbook(new MemoryStream(xlsx)).GetSheetAt(0).GetRow(0).Cells.Select(c => c.StringCellValue).ToList();

    [Fact]
    public async Task Import_templates_carry_the_form_columns_and_a_form_without_import_is_refused()
    {
        var client = await _factory.LoginAsync();
        var tid = await ImportFormAsync(client);
        // The main template lists the column comments of both areas in field order. The detail
        // template lists only the S01 ones.
        Assert.Equal(new[] { "标题", "等级", "金额", "物料", "数量" }, Headers(await client.GetByteArrayAsync($"api/Import/getImportTemplate/{tid}")));
        Assert.Equal(new[] { "物料", "数量" }, Headers(await client.GetByteArrayAsync($"api/Import/getDetailImportTemplate/{tid}")));

        var info = (JObject)await client.PostJsonAsync("api/sysCodeGenerateConfig/CodeInfo", new { mId = tid });
        // Turning import off with an empty codelist leaves the field rows alone. The template
        // request then fails with a message instead of a file.
        info["codeModel"]["isOpenImport"] = false;
        info["codelist"] = new JArray();
        await client.PostJsonAsync("api/sysCodeGenerateConfig/edit", info);
        var refused = await client.GetAsync($"api/Import/getImportTemplate/{tid}");
        Assert.Equal("未开启导入功能", (string)JToken.Parse(await refused.Content.ReadAsStringAsync())["message"]);
    }

    [Fact]
    public async Task Import_stores_masters_and_details_with_dictionary_codes_and_refuses_bad_rows()
    {
        var client = await _factory.LoginAsync();
        var tid = await ImportFormAsync(client);
        // Two master rows, each carrying one detail in the same sheet row.
        var file = BackendFactory.Xlsx(new[] { "标题", "等级", "金额", "物料", "数量" }, new[] { "甲", "高", "10", "A", "2" }, new[] { "乙", "低", "5", "B", "1" });

        var preview = await (await PostFileAsync(client, "api/Import/loadData", tid, file)).Content.ReadAsStringAsync();
        // loadData only previews. It returns one entry per sheet row with the mapped values,
        // including sku.
        Assert.Equal(new[] { "A", "B" }, JArray.Parse(preview).Select(r => (string)r["sku"]));
        var response = await PostFileAsync(client, "api/Import/importData", tid, file);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());

        var page = await client.PostJsonAsync("api/DynamicTable/page", new { tid, pageNo = 1, pageSize = 10, searchParameters = new[] { new { field = "title", op = "等于", value = "甲" } } });
        var row = page["rows"].Single();
        // The sheet value 高 is stored as its dictionary code H.
        Assert.Equal("H", (string)row["level"]);
        var record = (await client.PostJsonAsync("api/DynamicTable/detail", new { id = (long)row["id"], tid }))["data"];
        Assert.Equal("A", (string)record["details"].Single()["sku"]);
        // Imported detail rows get the same tenant as their master.
        Assert.Equal((long)record["TenantId"], (long)record["details"].Single()["tenantId"]);

        async Task<string> Refusal(byte[] bad) => (string)JToken.Parse(await (await PostFileAsync(client, "api/Import/importData", tid, bad)).Content.ReadAsStringAsync())["message"];
        // Importing the same file again is refused because title is unique, and the message lists
        // both existing titles.
        Assert.Equal("已存在编码：甲、乙", await Refusal(file));
        // Row numbers in the messages count data rows from 1, after the header.
        Assert.Equal("第1行，标题为必填项，不可为空", await Refusal(BackendFactory.Xlsx(new[] { "标题", "物料" }, new[] { "", "C" })));
        // A value missing from the dictionary names both the field and the value.
        Assert.Equal("第1行，等级字段填写的值为：中，未找到对应的信息", await Refusal(BackendFactory.Xlsx(new[] { "标题", "等级", "物料" }, new[] { "丙", "中", "C" })));
        // A title repeated inside the file is refused at its second occurrence.
        Assert.Equal("第2行，标题已重复", await Refusal(BackendFactory.Xlsx(new[] { "标题", "物料" }, new[] { "丁", "C" }, new[] { "丁", "D" })));
    }

    [Fact]
    public async Task Rows_of_one_master_are_grouped_and_sheet_values_are_stored_as_typed()
    {
        var client = await _factory.LoginAsync();
        var source = await DynamicFormTests.CreateFormAsync(client);
        // The popup source record whose title P1 the sheet refers to.
        await client.PostJsonAsync("api/DynamicTable/up", new { tid = source, data = new { id = "", title = "P1" }, details = new object[0] });
        var tid = await ImportFormAsync(client, source);
        var header = new[] { "标题", "等级", "等级名", "备注", "选择", "明细选择" };
        // Both rows share the title 甲, so they become one master. The remark contains a quote and
        // a backslash, which must be stored as entered.
        var file = BackendFactory.Xlsx(header, new[] { "甲", "高", "x", "a'b\\c", "P1", "" }, new[] { "甲", "高", "x", "a'b\\c", "P1", "P1" });

        Assert.True((await PostFileAsync(client, "api/Import/loadData", tid, file)).IsSuccessStatusCode);
        var response = await PostFileAsync(client, "api/Import/importData", tid, file);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        var row = (await client.PostJsonAsync("api/DynamicTable/page", new { tid, pageNo = 1, pageSize = 10 }))["rows"].Single();
        var record = (await client.PostJsonAsync("api/DynamicTable/detail", new { id = (long)row["id"], tid }))["data"];
        var detail = record["details"].Single();
        // pick and spick hold P1 from the source record, and sku holds that record's
        // CreatedUserName through the WriteBack, even though the sheet has no sku column.
        Assert.Equal(("P1", "P1", "superadmin"), ((string)record["pick"], (string)detail["spick"], (string)detail["sku"]));
        var extend = JObject.Parse((string)record["ExtendField"]);
        // level_Name is filled with the dictionary value 高 rather than the sheet's "x". Extend
        // fields end up inside the ExtendField JSON.
        Assert.Equal(("高", "a'b\\c"), ((string)extend["level_Name"], (string)extend["remark"]));
    }

    [Fact]
    public async Task Export_gives_the_chosen_columns_of_the_matching_records()
    {
        var client = await _factory.LoginAsync();
        var tid = await DynamicFormTests.CreateFormAsync(client);
        await client.PostJsonAsync("api/DynamicTable/up", new { tid, data = new { id = "", title = "导出甲", amount = "3" }, details = new[] { new { sku = "S1", qty = "1" } } });
        await client.PostJsonAsync("api/DynamicTable/up", new { tid, data = new { id = "", title = "导出乙", amount = "4" }, details = new object[0] });

        // The fields are given as column names, and A_sku brings in the detail column sku. An
        // empty ids array leaves the selection to the like filter on title.
        var response = await client.PostAsync("api/Export/exportData", new StringContent(JObject.FromObject(new
        {
            menuId = tid, fields = new[] { "title", "amount", "A_sku" }, ids = new long[0],
            searchParameters = new[] { new { field = "title", op = "like", value = "甲", extend = "N" } },
        }).ToString(), System.Text.Encoding.UTF8, "application/json"));
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        var sheet = new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
        Assert.Equal(new[] { "标题", "金额", "物料" }, sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
        // LastRowNum is zero-based, so 1 means a header and exactly one data row: "导出乙" is
        // filtered out.
        Assert.Equal(1, sheet.LastRowNum);
        // Only the title and sku cells are compared. The amount cell in column 1 is not checked.
        Assert.Equal(new[] { "导出甲", "S1" }, new[] { sheet.GetRow(1).GetCell(0).ToString(), sheet.GetRow(1).GetCell(2).ToString() });
    }
}
