/*
 * Integration tests that drive the dynamic-form endpoints over HTTP with a logged-in client, then
 * check the results through the API, through the DbContext or through raw SQL. Each test builds
 * its own form with CreateFormAsync. The id it returns is used as the generated table suffix, as
 * the menu id and as the tid passed to every record endpoint, so tests don't rely on each other's
 * data. Records are written through SaveAsync, where an empty id creates a row and a numeric id
 * updates that row. Form names get a random eight-character suffix so repeated runs stay clear of
 * the unique form-name check.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Norlavo.SYS.Application.Common;
using Norlavo.SYS.Core;
using Norlavo.SYS.Application.Service.Common.Query;
using Norlavo.SYS.WMS.Application.Service.Common.Query;

namespace Backend.Tests;

/// <summary>
/// The backend collection shares one BackendFactory, so these tests run one after another against
/// the same application and database.
/// </summary>
[Collection("backend")]
public class DynamicFormTests
{
    private readonly BackendFactory _factory;

    public DynamicFormTests(BackendFactory factory) => _factory = factory;

    /// <summary>
    /// Builds one field definition for BasicTable/add. queryWhether is "Y" only for main-area (M01)
    /// fields, so detail fields such as sku can't be searched until their config is edited, as the
    /// records test does.
    /// </summary>
    private static object Field(string name, string comment, string effect, string area = "M01", string extend = "N", string required = "N", string extendField = null)
        => new { columnName = name, columnComment = comment, effectType = effect, whetherDisplayArea = area, whetherExtendField = extend, whetherRequired = required, queryWhether = area == "M01" ? "Y" : "N", whetherTable = "Y", extendField };

    /// <summary>A form with a serial number, a unique required title, a summed amount, a date, an extension field and a detail table.</summary>
    public static async Task<long> CreateFormAsync(HttpClient client, string name = null)
    {
        // Sends seven fields: five in M01 and two in the S01 detail area. The tests below count 7
        // config rows for this reason, and SearchInfo returns only the five M01 names.
        var form = await client.PostJsonAsync("api/BasicTable/add", new
        {
            tableInfo = new { tableName = name ?? "表单" + Guid.NewGuid().ToString("N")[..8], tableType = 1 },
            fieldList = new[]
            {
                Field("code", "单号", "lsh"), Field("title", "标题", "input", required: "Y", extendField: "{\"unique\":1}"), Field("amount", "金额", "decimal", extendField: "{\"sum\":1}"),
                Field("applyDate", "日期", "dateTime"), Field("remark", "备注", "input", extend: "Y"), Field("sku", "物料", "input", "S01", required: "Y"), Field("qty", "数量", "integer", "S01"),
            },
        });
        // The new form id. The generated table is T_{id}, and the id is also used as the menu id.
        return (long)form["data"];
    }

    /// <summary>
    /// An empty id in data creates a record and a numeric id updates one. On update, details sent
    /// with an id are changed, details sent without one are added, and details left out are
    /// removed.
    /// </summary>
    private static Task<JToken> SaveAsync(HttpClient client, long tid, object data, params object[] details)
        => client.PostJsonAsync("api/DynamicTable/up", new { tid, data, details });

    [Fact]
    public async Task Forms_are_created_with_their_tables_and_menus_edited_and_deleted()
    {
        var client = await _factory.LoginAsync();
        var name = "表单" + Guid.NewGuid().ToString("N")[..8];
        var tid = await CreateFormAsync(client, name);
        // Reusing a name is refused at creation, and a column name starting with a digit is
        // refused. Both requests use the add endpoint's plain messages.
        Assert.Equal("表单名称已存在，请勿重复创建", await client.PostErrorAsync("api/BasicTable/add", new { tableInfo = new { tableName = name, tableType = 1 }, fieldList = new[] { Field("title", "标题", "input") } }));
        Assert.Equal("字段名：9bad不符合命名规则", await client.PostErrorAsync("api/BasicTable/add", new { tableInfo = new { tableName = name + "x", tableType = 1 }, fieldList = new[] { Field("9bad", "坏", "input") } }));
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            var gen = await db.Set<SysCodeGen>().SingleAsync(g => g.Id == tid);
            // Creating the form also writes its code-generation row with the main table, the
            // detail table and the detail foreign-key name.
            Assert.Equal(($"T_{tid}", $"T_{tid}_dt1", "mainid"), (gen.TableName, gen.DetailTableName, gen.DetailKey));
            // A menu row is created with the same id as the form, and it routes to the table name.
            Assert.Equal("/T_" + tid, (await db.Set<SysMenu>().SingleAsync(m => m.Id == tid)).Router);
            Assert.Equal(7, await db.Set<SysCodeGenConfig>().CountAsync(c => c.CodeGenId == tid));
        }
        var page = await client.PostJsonAsync("api/BasicTable/page", new { pageNo = 1, pageSize = 100 });
        Assert.Contains(page["rows"], r => (long)r["id"] == tid);

        var detail = await client.PostJsonAsync("api/BasicTable/detail", new { id = tid });
        var fields = (JArray)detail["fieldList"];
        // The edit sends back the fieldList read from detail, plus a new field. An explicit
        // netType is set on the new field only.
        var supplier = JObject.FromObject(Field("supplier", "供应商", "input"));
        supplier["netType"] = "string";
        fields.Add(supplier);
        await client.PostJsonAsync("api/BasicTable/edit", new { tableInfo = new { id = tid, tableName = name + "改" }, fieldList = fields });
        // Seven original fields plus supplier gives 8.
        Assert.Equal(8, (await client.PostJsonAsync("api/BasicTable/detail", new { id = tid }))["fieldList"].Count());
        // After the edit there is still exactly one serial-number rule for the lsh "code" field,
        // so editing does not add a second one.
        await _factory.WithDbAsync(async db => Assert.Equal(1, await db.Set<SysAssNum>().CountAsync(n => n.code == $"T_{tid}_code")));
        // The same naming rule applies on edit, but the message there carries the "操作失败：" prefix.
        Assert.Equal("操作失败：字段名：9bad不符合命名规则", await client.PostErrorAsync("api/BasicTable/edit", new { tableInfo = new { id = tid }, fieldList = new[] { Field("9bad", "坏", "input") } }));
        // Saving a value into supplier and reading it back shows the edit added a real column to
        // T_{tid}, not just a config row.
        var saved = await SaveAsync(client, tid, new { id = "", title = "改后", supplier = "甲" }, new { sku = "A" });
        Assert.Equal("甲", (string)(await client.PostJsonAsync("api/DynamicTable/detail", new { id = (long)saved["data"], tid }))["data"]["supplier"]);

        await client.PostJsonAsync("api/BasicTable/delete", new { ids = new[] { tid } });
        Assert.DoesNotContain((await client.PostJsonAsync("api/BasicTable/page", new { pageNo = 1, pageSize = 100 }))["rows"], r => (long)r["id"] == tid);
        // A delete request with no ids is refused instead of doing nothing.
        Assert.Equal("删除失败", await client.PostErrorAsync("api/BasicTable/delete", new { }));
    }

    [Fact]
    public async Task Form_configuration_is_read_and_edited_and_a_repeated_field_name_is_refused()
    {
        var client = await _factory.LoginAsync();
        var tid = await CreateFormAsync(client);
        // The config list covers all seven fields of both areas.
        Assert.Equal(7, (await client.GetJsonAsync($"api/sysCodeGenerateConfig/list?CodeGenId={tid}")).Count());
        Assert.Equal(new[] { "code", "title", "amount", "applyDate", "remark" }, (await client.PostJsonAsync("api/sysCodeGenerateConfig/SearchInfo", new { mId = tid })).Select(c => (string)c["columnName"]));

        var info = (JObject)await client.PostJsonAsync("api/sysCodeGenerateConfig/CodeInfo", new { mId = tid });
        var title = info["codelist"].Single(c => (string)c["columnName"] == "title");
        title["columnComment"] = "主题";
        // The whole CodeInfo object, changed in one place, is posted back to edit.
        await client.PostJsonAsync("api/sysCodeGenerateConfig/edit", info);
        Assert.Equal("主题", (string)(await client.GetJsonAsync($"api/sysCodeGenerateConfig/detail?Id={(long)title["id"]}"))["columnComment"]);
        Assert.Equal($"T_{tid}", (string)(await client.PostJsonAsync("api/sysCodeGenerateConfig/CodeInfo", new { mId = tid }))["codeModel"]["tableName"]);

        var copy = (JObject)title.DeepClone();
        copy["rowStatus"] = 8;
        ((JArray)info["codelist"]).Add(copy);
        // The cloned row, marked rowStatus 8, repeats the column name title within M01, so the
        // edit is refused. Renaming the clone to a name the entity lacks gives a different
        // refusal.
        Assert.Equal("M01出现重复的字段名: title", await client.PostErrorAsync("api/sysCodeGenerateConfig/edit", info));
        copy["columnName"] = "notAColumn";
        Assert.Equal("主表出现非实体字段名: notAColumn", await client.PostErrorAsync("api/sysCodeGenerateConfig/edit", info));

        // Pointing the form's MenuId at another menu leaves SearchInfo, which is keyed by mId,
        // still returning the five main fields.
        await _factory.WithDbAsync(db => db.Database.ExecuteSqlRawAsync("UPDATE sys_code_gen SET MenuId = 1 WHERE Id = {0}", tid));
        Assert.Equal(5, (await client.PostJsonAsync("api/sysCodeGenerateConfig/SearchInfo", new { mId = tid })).Count());
    }

    [Fact]
    public async Task Records_are_saved_listed_with_filters_and_sums_audited_and_deleted()
    {
        var client = await _factory.LoginAsync();
        var tid = await CreateFormAsync(client);
        // The first record has an extension value and two details, one with a negative quantity.
        // Its amount of 12.5 and the second record's -2.5 give the sum of 10 checked later.
        var first = (long)(await SaveAsync(client, tid, new { id = "", title = "一号", amount = "12.5", applyDate = "2026-05-01 00:00:00", extendField = new { remark = "急" } }, new { sku = "A", qty = "3" }, new { sku = "B", qty = "-2" }))["data"];
        await SaveAsync(client, tid, new { id = "", title = "二号", amount = "-2.5" });
        // Required fields are checked for the main table and for each detail row. The unique flag
        // on title refuses a second "一号".
        Assert.Equal("操作失败：主表字段：标题不能为空！", await client.PostErrorAsync("api/DynamicTable/up", new { tid, data = new { id = "", title = "" }, details = new object[0] }));
        Assert.Equal("操作失败：明细字段：物料不能为空！", await client.PostErrorAsync("api/DynamicTable/up", new { tid, data = new { id = "", title = "三号" }, details = new[] { new { qty = "1" } } }));
        Assert.Equal("操作失败：字段：标题的值：一号已存在！", await client.PostErrorAsync("api/DynamicTable/up", new { tid, data = new { id = "", title = "一号" }, details = new object[0] }));

        var record = (await client.PostJsonAsync("api/DynamicTable/detail", new { id = first, tid }))["data"];
        // The lsh field is filled on save with a prefix, the current date as yyMMdd and a
        // five-digit sequence.
        Assert.Matches($"^DY{DateTime.Now:yyMMdd}\\d{{5}}$", (string)record["code"]);
        Assert.Equal(new[] { -2L, 3L }, record["details"].Select(d => (long)d["qty"]).OrderBy(q => q));

        var detailId = (long)record["details"].Single(d => (string)d["sku"] == "A")["id"];
        // An empty applyDate is stored as null. ExtendField is merged with the stored JSON, not
        // replaced, so remark survives next to urgent. Detail B is left out and so is removed, A
        // is updated through its id and C is added.
        await SaveAsync(client, tid, new { id = first.ToString(), title = "一号改", applyDate = "", ExtendField = new { urgent = 1 } }, new { id = detailId, sku = "A", qty = "5" }, new { sku = "C", qty = "1" });
        record = (await client.PostJsonAsync("api/DynamicTable/detail", new { id = first, tid }))["data"];
        Assert.Equal(("一号改", JTokenType.Null), ((string)record["title"], record["applyDate"].Type));
        Assert.Equal(new[] { "A:5", "C:1" }, record["details"].Select(d => $"{d["sku"]}:{d["qty"]}").OrderBy(s => s));
        Assert.Equal(JObject.Parse("{\"remark\":\"急\",\"urgent\":1}"), JObject.Parse((string)record["ExtendField"]));

        // The fuzzy title search matches both "一号改" and "二号". With pageSize 1, 2 rows give 2
        // pages, and total holds the amount sum over all matches, 12.5 + (-2.5) = 10, not only
        // over the page.
        var page = await client.PostJsonAsync("api/DynamicTable/page", new { tid, pageNo = 1, pageSize = 1, searchParameters = new[] { new { field = "title", op = "模糊查询", value = "号" } } });
        Assert.Equal((2, 2, 10m), ((int)page["totalRows"], (int)page["totalPage"], (decimal)page["total"][0]["total"]));
        // extend = "Y" makes the filter look inside the ExtendField JSON rather than in a column.
        page = await client.PostJsonAsync("api/DynamicTable/page", new { tid, pageNo = 1, pageSize = 10, searchParameters = new[] { new { field = "remark", op = "等于", value = "急", extend = "Y" } } });
        Assert.Equal(first, (long)page["rows"].Single()["id"]);
        var info = (JObject)await client.PostJsonAsync("api/sysCodeGenerateConfig/CodeInfo", new { mId = tid });
        info["codelist"].Single(c => (string)c["columnName"] == "sku")["queryWhether"] = "Y";
        await client.PostJsonAsync("api/sysCodeGenerateConfig/edit", info);
        // A third record with two detail rows that both have sku D.
        await SaveAsync(client, tid, new { id = "", title = "三号", amount = "7" }, new { sku = "D" }, new { sku = "D" });
        page = await client.PostJsonAsync("api/DynamicTable/page", new { tid, pageNo = 1, pageSize = 10, searchParameters = new[] { new { field = "sku", op = "等于", value = "D" } } });
        // Filtering on a detail column returns the master once even though two of its details
        // match, and the sum is that record's 7.
        Assert.Equal((1, 7m), ((int)page["totalRows"], (decimal)page["total"][0]["total"]));

        // A fresh client without a login is rejected with 401 before any lookup.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.CreateClient().PostAsync("api/DynamicTable/detail", JsonContent.Create(new { id = first, tid }))).StatusCode);
        // No route matches Delete with an id in the path, so the result is 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("api/DynamicTable/Delete/1", JsonContent.Create(new { id = first, tid }))).StatusCode);

        await client.PostJsonAsync("api/DynamicTable/Audit", new { id = first, tid, auditType = 3, auditReason = "同意" });
        // The audit type sent is stored as AuditStatus.
        Assert.Equal(3, (int)(await client.PostJsonAsync("api/DynamicTable/detail", new { id = first, tid }))["data"]["AuditStatus"]);
        await client.PostJsonAsync("api/DynamicTable/delete", new { id = first, tid });
        page = await client.PostJsonAsync("api/DynamicTable/page", new { tid, pageNo = 1, pageSize = 10 });
        // Of the three records, the deleted first one no longer counts.
        Assert.Equal(2, (int)page["totalRows"]);
    }

    [Fact]
    public async Task Dates_are_stored_in_utc_and_shown_in_the_users_time_zone()
    {
        // The admin creates the form and a second account. The account's time zone is set in the
        // database, and a new login picks it up.
        var admin = await _factory.LoginAsync();
        var tid = await CreateFormAsync(admin);
        var account = "tz" + Guid.NewGuid().ToString("N")[..8];
        await admin.PostJsonAsync("api/sysUser/add", new { account, name = "O'Neil", password = "abc12345" });
        using (var scope = _factory.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<DefaultDbContext>().Database.ExecuteSqlRawAsync("UPDATE SysUser SET Timezone = 'Asia/Shanghai' WHERE Account = {0}", account);
        var user = await _factory.LoginAsync(account, "abc12345");

        // The user enters 08:00 local time. With Asia/Shanghai at UTC+8 the stored value is 00:00
        // UTC.
        var id = (long)(await SaveAsync(user, tid, new { id = "", title = "时区", applyDate = "2026-06-01 08:00:00" }))["data"];
        using (var scope = _factory.Services.CreateScope())
        {
            // EF Core's scalar SqlQueryRaw needs the column named Value to compose SingleAsync.
            // The doubled braces leave {0} as the parameter placeholder for id, while tid is
            // placed straight into the table name.
            var stored = await scope.ServiceProvider.GetRequiredService<DefaultDbContext>().Database.SqlQueryRaw<DateTime>($"SELECT applyDate AS Value FROM T_{tid} WHERE Id = {{0}}", id).SingleAsync();
            Assert.Equal(new DateTime(2026, 6, 1, 0, 0, 0), stored);
        }
        // Detail and page both turn the stored UTC value back into the user's zone.
        Assert.Equal("2026-06-01 08:00:00", (string)(await user.PostJsonAsync("api/DynamicTable/detail", new { id, tid }))["data"]["applyDate"]);
        var page = await user.PostJsonAsync("api/DynamicTable/page", new { tid, pageNo = 1, pageSize = 10 });
        Assert.Equal("2026-06-01 08:00:00", (string)page["rows"].Single(r => (long)r["id"] == id)["applyDate"]);
    }

    [Fact]
    public async Task Storage_document_types_are_kept()
    {
        var client = await _factory.LoginAsync();
        var tid = await CreateFormAsync(client);
        var name = "入库" + Guid.NewGuid().ToString("N")[..8];
        // A storage document type is linked to the form through tableId.
        var id = (long)(await client.PostJsonAsync("api/BasicTableStorage/add", new { name, tableId = tid, direction = 1, extendField = "{}" }))["data"];
        // A second add with the same name is refused, even without a tableId.
        Assert.Equal("名称已存在或者前置单据已使用，请勿重复创建", await client.PostErrorAsync("api/BasicTableStorage/add", new { name, direction = 1 }));
        await client.PostJsonAsync("api/BasicTableStorage/edit", new { id, extendField = "{\"a\":1}" });
        Assert.Equal("{\"a\":1}", (string)(await client.PostJsonAsync("api/BasicTableStorage/detail", new { id }))["extendField"]);
        Assert.Contains((await client.PostJsonAsync("api/BasicTableStorage/page", new { pageNo = 1, pageSize = 100 }))["rows"], r => (long)r["id"] == id);
        await client.PostJsonAsync("api/BasicTableStorage/delete", new { ids = new[] { id } });
        Assert.DoesNotContain((await client.PostJsonAsync("api/BasicTableStorage/page", new { pageNo = 1, pageSize = 100 }))["rows"], r => (long)r["id"] == id);
    }

    /// <summary>
    /// The shape the generic query maps its rows into. The test reads only Title.
    /// </summary>
    public class TitleRow
    {
        public string Title { get; set; }
    }

    [Fact]
    public async Task The_generic_query_and_the_tenant_connection_work_through_DI()
    {
        var client = await _factory.LoginAsync();
        var tid = await CreateFormAsync(client);
        await SaveAsync(client, tid, new { id = "", title = "甲", extendField = new { remark = "x" } });
        await SaveAsync(client, tid, new { id = "", title = "乙" });
        using var scope = _factory.Services.CreateScope();
        var query = scope.ServiceProvider.GetRequiredService<IQueryCommonService>();
        var table = $"T_{tid}";
        // The table has two live records. The IsDeleted filter together with the JSON filter on
        // ExtendField.remark = "x" leaves only "甲", which is the only record saved with that
        // extension value.
        var page = await query.QueryAsync<TitleRow>(table, new List<QueryParam> { new() { TableName = table, FieldName = "IsDeleted", Value = "0" } },
            new List<JsonQueryParam> { new() { TableName = table, FieldName = "ExtendField", Path = "remark", Value = "x" } });
        Assert.Equal("甲", page.Rows.Single().Title);

        var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
        var tenant = await db.Set<SysTenant>().AsNoTracking().FirstAsync();
        // The assertion holds only if TenantConnection returns the value written just above for
        // the first tenant.
        await db.Database.ExecuteSqlRawAsync("UPDATE SysTenant SET Connection = 'Server=here' WHERE Id = {0}", tenant.Id);
        Assert.Equal("Server=here", await scope.ServiceProvider.GetRequiredService<IDynamicRepositoryInfo>().TenantConnection(tenant.Id.ToString()));
    }
}
