/*
 * Integration tests for import rules, their column definitions, file-object links and language
 * entries. RuleWithFileAsync saves a SysFile directly through the DbContext, creates a rule
 * pointing at it through the edit endpoint with id 0, and finds the rule's id again by its random
 * name. The column definitions map sheet headers to SysLanguage fields. The language test uses
 * them to upload a workbook and then reads the imported entries back through the language
 * endpoints.
 */
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;
using Norlavo.SYS.Core;

namespace Backend.Tests;

[Collection("backend")]
public class ImportRuleTests
{
    private readonly BackendFactory _factory;

    public ImportRuleTests(BackendFactory factory) => _factory = factory;

    /// <summary>An import rule with an attached template file, and the file's id.</summary>
    private async Task<(long Rule, long File)> RuleWithFileAsync(HttpClient client)
    {
        // The file row must belong to the logged-in tenant to show up with the rule.
        var tenant = (long)(await client.GetJsonAsync("api/Auth/GetLoginUser"))["tenantId"];
        var file = new SysFile { FileOriginName = "模板.xlsx", FilePath = "http://files/b", FileObjectName = "t.xlsx", TenantId = tenant };
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            db.Add(file);
            await db.SaveChangesAsync();
        }
        var name = "规则" + Guid.NewGuid().ToString("N")[..8];
        // An id of 0 makes edit create the rule.
        await client.PostJsonAsync("api/WYSImportRule/edit", new { id = 0, templateName = name, fileType = 1, infomationType = 1, fileId = file.Id });
        var page = await client.PostJsonAsync("api/WYSImportRule/page", new { pageNo = 1, pageSize = 10, templateName = name });
        // The name is random, so the filtered page holds exactly this rule.
        return ((long)page["rows"].Single()["id"], file.Id);
    }

    [Fact]
    public async Task Import_rules_keep_their_template_file_and_their_column_rules_save_in_batches()
    {
        var client = await _factory.LoginAsync();
        var (rule, file) = await RuleWithFileAsync(client);
        var row = (await client.PostJsonAsync("api/WYSImportRule/page", new { pageNo = 1, pageSize = 100 }))["rows"].Single(r => (long)r["id"] == rule);
        // The page joins the file's original name onto the rule row.
        Assert.Equal(("模板.xlsx", file), ((string)row["fileName"], (long)row["fileId"]));
        await client.PostJsonAsync("api/WYSImportRule/edit", new { id = rule, templateName = "改名", fileId = file });
        // An edit that leaves out fileId clears the link: the page then shows fileId 0.
        await client.PostJsonAsync("api/WYSImportRule/edit", new { id = rule, templateName = "改名" });
        Assert.Equal("改名", (string)(await client.GetJsonAsync($"api/WYSImportRule/detail?Id={rule}"))["templateName"]);
        Assert.Equal(0, (long)(await client.PostJsonAsync("api/WYSImportRule/page", new { pageNo = 1, pageSize = 100 }))["rows"].Single(r => (long)r["id"] == rule)["fileId"]);
        // A rule id that doesn't exist is refused with the message shown.
        Assert.Equal("旧密码输入错误或记录不存在", await client.PostErrorAsync("api/WYSImportRule/edit", new { id = 1, templateName = "x" }));

        foreach (var (field, desc) in new[] { ("Name", "词条"), ("Type", "类型") })
            await client.PostJsonAsync("api/WYSImportRuleDefine/add", new { wysImportRuleId = rule, sysTableName = "SysLanguage", sysTableField = field, fieldDesc = desc });
        var defines = (await client.PostJsonAsync("api/WYSImportRuleDefine/list", new { wysImportRuleId = rule })).ToList();
        var name = defines.Single(d => (string)d["sysTableField"] == "Name");
        name["fieldDesc"] = "名称";
        var type = defines.Single(d => (string)d["sysTableField"] == "Type");
        type["rowStatus"] = 32;
        // One batch holds an unchanged-status row with a new description, the Type row marked 32
        // and a new Mean row marked 8. Afterwards only Mean and Name remain.
        await client.PostJsonAsync("api/WYSImportRuleDefine/bulledit", new object[] { name, type, new { wysImportRuleId = rule, sysTableName = "SysLanguage", sysTableField = "Mean", fieldDesc = "译文", rowStatus = 8 } });
        var after = await client.PostJsonAsync("api/WYSImportRuleDefine/list", new { wysImportRuleId = rule });
        Assert.Equal(new[] { "Mean:译文", "Name:名称" }, after.Select(d => $"{d["sysTableField"]}:{d["fieldDesc"]}").OrderBy(s => s));
        Assert.Equal("记录不存在", await client.PostErrorAsync("api/WYSImportRuleDefine/edit", new { id = 1, fieldDesc = "x" }));
        var defineId = (long)after.First()["id"];
        Assert.Equal(defineId, (long)(await client.PostJsonAsync("api/WYSImportRuleDefine/detail", new { id = defineId }))["id"]);
        await client.PostJsonAsync("api/WYSImportRuleDefine/delete", new { id = defineId });
        // Of the two defines left, one was deleted. The page endpoint takes its filters from the
        // query string and ignores the empty body.
        Assert.Equal(1, (int)(await client.PostJsonAsync($"api/WYSImportRuleDefine/page?WysImportRuleId={rule}&PageNo=1&PageSize=10", new { }))["totalRows"]);

        // The list also contains id 1, which does not exist, yet the real rule is still deleted.
        await client.PostJsonAsync("api/WYSImportRule/delete", new { ids = new[] { 1, rule } });
        Assert.DoesNotContain(await client.GetJsonAsync("api/WYSImportRule/list"), r => (long)r["id"] == rule);
    }

    [Fact]
    public async Task File_links_are_kept_and_business_ids_give_their_file_paths()
    {
        var client = await _factory.LoginAsync();
        var (rule, _) = await RuleWithFileAsync(client);
        // The rule id works as a business id, and the path is the file's FilePath and
        // FileObjectName joined by a slash.
        Assert.Equal("http://files/b/t.xlsx", (string)(await client.GetJsonAsync($"api/SysFileObject/getFileListByBizIds?ids={rule}")).Single()["path"]);

        // A fresh generated id keeps the page filter on ObjectId down to this one row.
        var objectId = Yitter.IdGenerator.YitIdHelper.NextId();
        await client.PostJsonAsync("api/SysFileObject/add", new { objectType = 1, objectId });
        var id = (long)(await client.GetJsonAsync($"api/SysFileObject/page?ObjectId={objectId}&PageNo=1&PageSize=10"))["rows"].Single()["id"];
        await client.PostJsonAsync("api/SysFileObject/edit", new { id, objectType = 2, objectId });
        Assert.Equal(2, (int)(await client.GetJsonAsync($"api/SysFileObject/detail?Id={id}"))["objectType"]);
        Assert.Equal("记录不存在", await client.PostErrorAsync("api/SysFileObject/edit", new { id = 1, objectType = 2, objectId }));
        await client.PostJsonAsync("api/SysFileObject/delete", new { id });
        Assert.DoesNotContain(await client.GetJsonAsync("api/SysFileObject/list"), r => (long)r["id"] == id);
    }

    [Fact]
    public async Task Languages_are_kept_listed_by_type_and_imported_through_a_rule()
    {
        var client = await _factory.LoginAsync();
        var (rule, _) = await RuleWithFileAsync(client);
        // The three fieldDesc values become the headers the uploaded sheet must carry.
        foreach (var (field, desc) in new[] { ("Name", "词条"), ("Type", "类型"), ("Mean", "译文") })
            await client.PostJsonAsync("api/WYSImportRuleDefine/add", new { wysImportRuleId = rule, sysTableName = "SysLanguage", sysTableField = field, fieldDesc = desc });
        var type = "t" + Guid.NewGuid().ToString("N")[..8];
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet();
        string[][] rows = { new[] { "词条", "类型", "译文" }, new[] { "Save", type, "保存" }, new[] { "Cancel", type, "取消" } };
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < 3; c++)
                (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
        using var stream = new MemoryStream();
        workbook.Write(stream);
        // The server reads the workbook from the "file" part and the rule id from the "Id" part.
        var form = new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()) { Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") } }, "file", "lang.xlsx" }, { new StringContent(rule.ToString()), "Id" } };
        Assert.True((await client.PostAsync("api/syslanguage/ExcelUpload?contractOrderType=0", form)).IsSuccessStatusCode);

        await client.PostJsonAsync("api/syslanguage/add", new { name = "Ok", type, mean = "确定" });
        // list returns one object per type, mapping each lower-cased name to its meaning, so the
        // imported Save and Cancel sit next to the added Ok.
        var dictionary = await client.PostJsonAsync("api/syslanguage/list", new { type });
        Assert.Equal(("保存", "取消", "确定"), ((string)dictionary["save"], (string)dictionary["cancel"], (string)dictionary["ok"]));

        // Filters go in the query string. Name and type together single out the added entry.
        var page = await client.PostJsonAsync($"api/syslanguage/page?Type={type}&Name=Ok&PageNo=1&PageSize=10", new { });
        var id = (long)page["rows"].Single()["id"];
        await client.PostJsonAsync("api/syslanguage/edit", new { id, name = "Ok", type, mean = "好" });
        Assert.Equal("好", (string)(await client.PostJsonAsync("api/syslanguage/detail", new { id }))["mean"]);
        Assert.Equal("记录不存在", await client.PostErrorAsync("api/syslanguage/edit", new { id = 1, name = "x" }));
        await client.PostJsonAsync("api/syslanguage/delete", new { id });
        // Of the three entries of this type, the deleted Ok is gone.
        Assert.Equal(2, (await client.PostJsonAsync("api/syslanguage/list", new { type })).Count());
    }
}
