using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norlavo.SYS.Core;
using NPOI.XSSF.UserModel;

namespace Backend.Tests;

/// <summary>
/// The program on the MariaDB and Redis that the test command started, with a database of its own
/// (norlavo_test, made fresh for each run) and its own Redis key prefix.
/// </summary>
public class BackendFactory : WebApplicationFactory<Program>
{
    public const string Database = "norlavo_test";
    public const string Connection = "Server=127.0.0.1;Port=3306;Database=" + Database + ";Uid=norlavo;Pwd=norlavo;CharSet=utf8mb4;AllowUserVariables=True";

    public BackendFactory()
    {
        using (var db = new MySqlConnection("Server=127.0.0.1;Port=3306;Uid=norlavo;Pwd=norlavo"))
        {
            db.Open();
            new MySqlCommand($"DROP DATABASE IF EXISTS `{Database}`", db).ExecuteNonQuery();
        }
        foreach (var name in new[] { "DefaultConnection", "SaasDBConnection", "CustomConnection" })
            Environment.SetEnvironmentVariable("ConnectionStrings__" + name, Connection);
        Environment.SetEnvironmentVariable("DbSet__MasterDb", Database);
        Environment.SetEnvironmentVariable("DbSet__PublicDb", Database);
        Environment.SetEnvironmentVariable("Cache__InstanceName", "norlavo_test:");
    }

    /// <summary>A client logged in as the seeded super admin through the login endpoint.</summary>
    public async Task<HttpClient> LoginAsync(string account = "superadmin", string password = "123456")
    {
        var client = CreateClient();
        var login = await client.PostJsonAsync("api/Auth/Login", new { account, password });
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)login["token"]);
        return client;
    }

    /// <summary>Runs the work on a DbContext of its own scope (no request, so no tenant filter).</summary>
    public async Task WithDbAsync(Func<DefaultDbContext, Task> work)
    {
        using var scope = Services.CreateScope();
        await work(scope.ServiceProvider.GetRequiredService<DefaultDbContext>());
    }

    /// <summary>A port on this machine that nothing listens on.</summary>
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>An .xlsx workbook whose first sheet holds the rows as text cells.</summary>
    public static byte[] Xlsx(params string[][] rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet();
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < rows[r].Length; c++)
                (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
        using var stream = new MemoryStream();
        workbook.Write(stream);
        return stream.ToArray();
    }
}

[CollectionDefinition("backend")]
public class BackendCollection : ICollectionFixture<BackendFactory>
{
}

public static class HttpClientJsonExtensions
{
    /// <summary>POSTs the value as JSON and reads the answer, failing on an error status.</summary>
    public static async Task<JToken> PostJsonAsync(this HttpClient client, string url, object value)
        => await ReadAsync(await client.PostAsync(url, Json(value)));

    public static async Task<JToken> GetJsonAsync(this HttpClient client, string url)
        => await ReadAsync(await client.GetAsync(url));

    /// <summary>POSTs the value as JSON and returns the error answer's message (the call must fail).</summary>
    public static async Task<string> PostErrorAsync(this HttpClient client, string url, object value)
    {
        var response = await client.PostAsync(url, Json(value));
        var body = await response.Content.ReadAsStringAsync();
        Assert.False(response.IsSuccessStatusCode, body);
        return (string)JToken.Parse(body)["message"];
    }

    /// <summary>The value as a JSON body, written by Newtonsoft as the program reads it.</summary>
    private static StringContent Json(object value) => new(JsonConvert.SerializeObject(value), System.Text.Encoding.UTF8, "application/json");

    private static async Task<JToken> ReadAsync(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, body);
        if (body.Length == 0) return null;
        return response.Content.Headers.ContentType?.MediaType == "text/plain" ? new JValue(body) : JToken.Parse(body);
    }
}
