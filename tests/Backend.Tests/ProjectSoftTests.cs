/*
 * Tests the software release form. Releases are saved through the dynamic form endpoints under a
 * fixed form id, and every save adds a version history row. An anonymous update check gives
 * clients on older versions the newest package. ReleaseAsync prepares two stored files and a
 * release updated from 1.0 to 2.0, using a random app key so that each test's rows stay separate.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Norlavo.SYS.Core;

namespace Backend.Tests;

[Collection("backend")]
public class ProjectSoftTests
{
    /// <summary>
    /// The release form id, defined on the database context, is sent as tid on every save, page and
    /// delete call.
    /// </summary>
    private const long Form = DefaultDbContext.SysProjectSoftFormId;
    private readonly BackendFactory _factory;

    public ProjectSoftTests(BackendFactory factory) => _factory = factory;

    /// <summary>A release of two versions, each with its package file, and its id and app key.</summary>
    private async Task<(long Id, string AppKey)> ReleaseAsync(HttpClient client)
    {
        var tenant = (long)(await client.GetJsonAsync("api/Auth/GetLoginUser"))["tenantId"];
        // The file rows are written directly to the database so that their Ids can be referenced.
        var files = new[] { new SysFile { FileBucket = "b", FilePath = "soft", FileObjectName = "v1.zip", TenantId = tenant }, new SysFile { FileBucket = "b", FilePath = "soft", FileObjectName = "v2.zip", TenantId = tenant } };
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            db.AddRange(files);
            await db.SaveChangesAsync();
        }
        var appKey = "APP" + Guid.NewGuid().ToString("N")[..8];
        // The first save inserts version 1.0. The second save reuses the returned id to update the
        // same release to 2.0 with the second file.
        var saved = await client.PostJsonAsync("api/sysProjectSoft/up", new { tid = Form, data = new { id = "", appKey, appName = "端", version = "1.0", type = "1", updateDetail = "首版", sysFileId = files[0].Id.ToString() }, details = new object[0] });
        var id = (long)saved["data"];
        await client.PostJsonAsync("api/sysProjectSoft/up", new { tid = Form, data = new { id = id.ToString(), appKey, version = "2.0", type = "1", updateDetail = "修复", sysFileId = files[1].Id.ToString() }, details = new object[0] });
        return (id, appKey);
    }

    [Fact]
    public async Task Releases_keep_their_version_history_with_download_urls_and_refuse_missing_fields()
    {
        var client = await _factory.LoginAsync();
        var (id, appKey) = await ReleaseAsync(client);
        var page = await client.PostJsonAsync("api/sysProjectSoft/page", new { tid = Form, pageNo = 1, pageSize = 10, searchParameters = new[] { new { field = "appKey", op = "等于", value = appKey } } });
        Assert.Equal("2.0", (string)page["rows"].Single()["version"]);
        var history = await client.PostJsonAsync("api/sysProjectSoft/pageHistory", new { sysProjectSoftId = id, pageNo = 1, pageSize = 10 });
        // History lists both versions newest first, each with its file's URL built from the
        // bucket, path and object name.
        Assert.Equal(new[] { "2.0:http://127.0.0.1:9000/b/soft/v2.zip", "1.0:http://127.0.0.1:9000/b/soft/v1.zip" }, history["rows"].Select(r => $"{r["version"]}:{r["sysFileUrl"]}"));
        var detail = (await client.PostJsonAsync("api/sysProjectSoft/detail", new { id }))["data"];
        Assert.Equal(("修复", "http://127.0.0.1:9000/b/soft/v2.zip"), ((string)detail["updateDetail"], (string)detail["sysFileUrl"]));

        // Each payload lacks or spoils one field: the version, the update text, a numeric type or
        // the file id. The save answers with that field's message in the body rather than with an
        // HTTP error.
        foreach (var (data, message) in new (object, string)[]
        {
            (new { id = "", type = "1", updateDetail = "x", sysFileId = "1" }, "版本号必填！"), (new { id = "", version = "3", type = "1", sysFileId = "1" }, "更新内容必填！"),
            (new { id = "", version = "3", type = "a", updateDetail = "x", sysFileId = "1" }, "软件类型必填且格式需正确！"), (new { id = "", version = "3", type = "1", updateDetail = "x" }, "文件路径Id必填！"),
        })
            Assert.Equal(message, (string)(await client.PostJsonAsync("api/sysProjectSoft/up", new { tid = Form, data, details = new object[0] }))["message"]);

        var oldest = (long)history["rows"].Last()["id"];
        await client.PostJsonAsync("api/sysProjectSoft/deleteHistory", new { id = oldest });
        // A second delete of the same history row is refused with a message.
        Assert.Equal("记录不存在，无法重复删除！", (string)(await client.PostJsonAsync("api/sysProjectSoft/deleteHistory", new { id = oldest }))["message"]);
        await client.PostJsonAsync("api/sysProjectSoft/delete", new { id, tid = Form });
        Assert.Equal("未查到数据！", (string)(await client.PostJsonAsync("api/sysProjectSoft/detail", new { id }))["message"]);
    }

    [Fact]
    public async Task The_update_check_gives_older_versions_the_newest_package_and_counts_it()
    {
        var client = await _factory.LoginAsync();
        var (id, appKey) = await ReleaseAsync(client);
        // The update check is called without logging in.
        var anonymous = _factory.CreateClient();
        async Task<JToken> Check(string version)
        {
            var response = await anonymous.PostAsync("AuthozizamanInfo/Authozizaman/GetFurtherService/6/ModuleInfo", new StringContent(new JObject { ["AppKey"] = appKey, ["Version"] = version }.ToString(), System.Text.Encoding.UTF8, "application/json"));
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }
        var older = await Check("1.0");
        // A client on an older version gets code 200 and the URL of the newest package.
        Assert.Equal((200, "http://127.0.0.1:9000/b/soft/v2.zip"), ((int)older["code"], (string)older["data"]["downPath"]));
        // A client already on the current version gets the latest update text as its message, and
        // an unknown version is refused.
        Assert.Equal("修复", (string)(await Check("2.0"))["message"]);
        Assert.Equal("当前版号不存在[0.1]！", (string)(await Check("0.1"))["message"]);
        var history = await client.PostJsonAsync("api/sysProjectSoft/pageHistory", new { sysProjectSoftId = id, pageNo = 1, pageSize = 10 });
        // Of the three checks, only the one that handed out the package is counted, so the newest
        // history row shows one download.
        Assert.Equal(1, (int)history["rows"].First()["downAount"]);
    }
}
