/*
 * Tests the shared services of the program. Uploads land in the folder-backed object store under
 * the content root and in SysFile rows. Mails that cannot be sent are logged as failed. The
 * dictionary lookup answers without a login, the database-information endpoints list locators,
 * tables and columns, and the basic data services are resolved from DI. Some checks go over HTTP
 * and others use a DbContext or service from a scope of the shared factory. Random codes and
 * subjects keep each test's rows apart in the shared database.
 */
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Norlavo.SYS.Application.Service.Common.BasicService.Basic;
using Norlavo.SYS.Core;

namespace Backend.Tests;

[Collection("backend")]
public class CommonServiceTests
{
    private readonly BackendFactory _factory;

    public CommonServiceTests(BackendFactory factory) => _factory = factory;

    /// <summary>
    /// Sends the bytes as one multipart part named "file" with the file name "报告 v1.txt" and
    /// returns the response unchecked, so callers can test both success and refusal.
    /// </summary>
    private static async Task<HttpResponseMessage> UploadAsync(HttpClient client, string url, byte[] content, string contentType)
    {
        var file = new ByteArrayContent(content);
        file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        return await client.PostAsync(url, new MultipartFormDataContent { { file, "file", "报告 v1.txt" } });
    }

    [Fact]
    public async Task Uploads_store_the_file_row_and_object_and_refuse_other_types_large_files_and_parent_folders()
    {
        var client = await _factory.LoginAsync();
        var answer = JToken.Parse(await (await UploadAsync(client, "api/commom/newupload?folder=docs/a", "hello"u8.ToArray(), "text/plain")).Content.ReadAsStringAsync());
        Assert.True((bool)answer["success"], answer.ToString());
        var url = (string)answer["data"]["url"];
        // The test expects the two Chinese characters and the space of "报告 v1.txt" to each become
        // "_", giving "___v1_", followed by 15 digits and the original .txt extension.
        Assert.Matches(@"^http://127\.0\.0\.1:9000/norlavo/\d+/upload/docs/a/___v1_\d{15}\.txt$", url);
        using (var scope = _factory.Services.CreateScope())
        {
            var row = await scope.ServiceProvider.GetRequiredService<DefaultDbContext>().Set<SysFile>().FindAsync((long)answer["data"]["id"]);
            // The stored object name equals the last segment of the returned URL.
            Assert.Equal(url.Split('/')[^1], row.FileObjectName);
            var root = scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>().ContentRootPath;
            Assert.Equal("hello", await File.ReadAllTextAsync(Path.Combine(root, "App_Data/oss/127.0.0.1_9000", url["http://127.0.0.1:9000/".Length..])));
        }
        // The older "upload" route accepts the same file as well.
        Assert.True((bool)JToken.Parse(await (await UploadAsync(client, "api/commom/upload", "x"u8.ToArray(), "text/plain")).Content.ReadAsStringAsync())["success"]);

        // Uploads through the given route, requires an error status and returns the error's
        // message.
        async Task<string> Refused(string route, byte[] content, string type)
        {
            var response = await UploadAsync(client, route, content, type);
            Assert.False(response.IsSuccessStatusCode);
            return (string)JToken.Parse(await response.Content.ReadAsStringAsync())["message"];
        }
        Assert.Equal("文件格式不允许", await Refused("api/commom/upload", "x"u8.ToArray(), "application/x-msdownload"));
        // 10241 × 1024 = 10,486,784 bytes, one KiB more than 10 MiB (10,485,760).
        Assert.Equal("文件超过允许大小", await Refused("api/commom/upload", new byte[10241 * 1024], "text/plain"));
        // A folder path that climbs out through ".." is refused.
        Assert.Equal("文件夹名称不合法", await Refused("api/commom/newupload?folder=a/../../b", "x"u8.ToArray(), "text/plain"));
    }

    [Fact]
    public async Task A_mail_that_cannot_be_sent_is_logged_as_failed()
    {
        var client = await _factory.LoginAsync();
        // FreePort gives a loopback port with no listener, so the mail server connection fails.
        // The setting is changed in the program's global configuration, so it stays in place for
        // the rest of the run.
        Furion.App.Configuration["EmailSettings:Port"] = BackendFactory.FreePort().ToString();
        // The random subject filters the mail log down to this test's two rows.
        var subject = Guid.NewGuid().ToString("N");
        // PostJsonAsync requires a success status, so a send that fails still answers success and
        // is only logged.
        await client.PostJsonAsync("api/Email/SendEmail", new { subject, body = "<b>x</b>", from = "a@localhost", to = new[] { "b@localhost" } });
        await client.PostJsonAsync("api/SystemTest/TestEmail", new { subject, body = "<b>y</b>", to = new[] { "c@localhost" }, cc = new string[0], bcc = new string[0] });

        var rows = (await client.PostJsonAsync("api/SystemLog/EmailLogPage", new { pageNo = 1, pageSize = 10, subject }))["rows"];
        // The rows come newest first: TestEmail's recipient, then SendEmail's.
        Assert.Equal(new[] { "c@localhost", "b@localhost" }, rows.Select(r => (string)r["to"]));
        Assert.All(rows, r => Assert.Equal("发送失败", (string)r["status"]));
        Assert.All(rows, r => Assert.False(string.IsNullOrEmpty((string)r["errorMessage"])));
        Assert.Equal("superadmin", (string)rows[0]["userName"]);
    }

    [Fact]
    public async Task The_public_dictionary_lookup_answers_without_a_login_in_sort_order()
    {
        var code = "T" + Guid.NewGuid().ToString("N")[..8];
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            var type = new SysDictType { Code = code, Name = "语言" };
            db.Add(type);
            // The type is saved first so its generated Id exists before the data rows refer to it.
            await db.SaveChangesAsync();
            db.AddRange(new SysDictData { TypeId = type.Id, Code = "en", Value = "English", Sort = 2 }, new SysDictData { TypeId = type.Id, Code = "zh", Value = "中文", Sort = 1 });
            await db.SaveChangesAsync();
        }
        var client = _factory.CreateClient();
        // The rows come back in Sort order (zh 1, en 2), not in insertion order, and this client
        // has no token.
        Assert.Equal(new[] { "zh", "en" }, (await client.GetJsonAsync($"api/getlanguage?code={code}")).Select(d => (string)d["code"]));
        // An unknown code gives an empty list, not an error.
        Assert.Empty(await client.GetJsonAsync("api/getlanguage?code=none"));
    }

    [Fact]
    public async Task Database_information_lists_locators_schemas_tables_and_columns()
    {
        var client = await _factory.LoginAsync();
        var databases = await client.GetJsonAsync("api/SysCommon/DatabaseList");
        // The comment of the master locator is the database the factory named through
        // DbSet__MasterDb.
        Assert.Equal(BackendFactory.Database, (string)databases.Single(d => (string)d["databaseName"] == "MasterDbContextLocator")["databaseComment"]);
        Assert.Equal(4, databases.Count());
        // r.First.First is the value of each row's first property, here the schema name.
        Assert.Contains(await client.GetJsonAsync("api/SysCommon/TableList?db=CustomDbContextLocator"), r => r.First.First.ToString() == BackendFactory.Database);
        // "sys_fi" matches table names by prefix or part, and only sys_file fits.
        Assert.Equal(new[] { "sys_file" }, (await client.GetJsonAsync($"api/SysCommon/GetDataBaseTableInfo?databaseName={BackendFactory.Database}&tableName=sys_fi")).Select(t => (string)t["key"]));

        // With databaseName empty, the test still expects the columns of sys_file.
        var columns = await client.GetJsonAsync("api/SysCommon/InformationList?databaseName=&tableName=sys_file");
        Assert.Equal("PRI", (string)columns.Single(c => (string)c["columnName"] == "Id")["columnKey"]);
        Assert.True((bool)columns.Single(c => (string)c["columnName"] == "FilePath")["isNullable"]);
        Assert.False((bool)columns.Single(c => (string)c["columnName"] == "FileLocation")["isNullable"]);
        // GetAsync does not check the status, so only the refusal's message is read.
        var refused = await client.GetAsync("api/SysCommon/InformationList?databaseName=&tableName=");
        Assert.Equal("请选择表名称", (string)JToken.Parse(await refused.Content.ReadAsStringAsync())["message"]);
    }

    [Fact]
    public async Task Basic_data_services_from_DI_read_write_and_soft_delete()
    {
        using var scope = _factory.Services.CreateScope();
        var services = scope.ServiceProvider;
        var code = Guid.NewGuid().ToString("N");

        var customers = services.GetRequiredService<ISysCustomerService>();
        // Two customers are added, with codes code and code+"b".
        await customers.AddCustomerListAsync(new List<SysCustomer> { new() { Code = code }, new() { Code = code + "b" } });
        var customer = await customers.GetCustomerByCodeAsync(code);
        customer.Code = code + "a";
        await customers.UpdateCustomerAsync(customer);
        // After the rename no customer has the plain code, so of the three codes asked for only
        // two match. OrderBy fixes the order for the comparison.
        Assert.Equal(new[] { code + "a", code + "b" }, (await customers.GetCustomerListByCodesAsync(new List<string> { code, code + "a", code + "b" })).Select(c => c.Code).OrderBy(c => c));
        await customers.DeleteCustomerAsync(customer.Id);
        Assert.Null(await customers.GetCustomerAsync(customer.Id));
        // A second delete of the same id is expected not to throw.
        await customers.DeleteCustomerAsync(customer.Id);

        var products = services.GetRequiredService<ISysProductService>();
        await products.AddProductAsync(new SysProduct { Code = code, TenantId = 77 });
        var product = await products.GetProductByCodeAsync(code);
        // The test expects tenant 77 to hold only this product.
        Assert.Equal(product.Id, (await products.GetProductListAsync(77)).Single().Id);
        await products.DeleteProductListAsync(new List<long> { product.Id });
        // After the list delete, the deleted product's id no longer matches.
        Assert.Empty(await products.GetProductListByIdsAsync(new List<long> { product.Id }));

        var suppliers = services.GetRequiredService<ISysSupplierService>();
        await suppliers.AddSupplierAsync(new SysSupplier { Code = code });
        var supplier = await suppliers.GetSupplierByCodeAsync(code);
        await suppliers.DeleteSupplierAsync(supplier.Id);
        Assert.Empty(await suppliers.GetSuppliersByCodesAsync(new List<string> { code }));

        var categories = services.GetRequiredService<ISysProductCategoryService>();
        var category = new SysProductCategory();
        // Adding the category sets its Id, which the reads below use.
        await categories.AddProductCategoryAsync(category);
        Assert.NotNull(await categories.GetProductCategoryListAsync(category.Id));
        await categories.DeleteProductCategoryAsync(category.Id);
        // After the delete, reading by the same id gives null.
        Assert.Null(await categories.GetProductCategoryListAsync(category.Id));
    }
}
