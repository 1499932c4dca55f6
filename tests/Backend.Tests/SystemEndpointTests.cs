/*
 * Calls the test endpoints and checks their answers, the database rows and Redis keys they touch,
 * and the requests they send out. The code-rule test seeds a rule directly in the database and
 * follows one serial counter across every generation endpoint, so each expected code depends on
 * how many codes came before it. Outbound calls are caught by ListenOnce, whose URL is written
 * into configuration before the endpoint is called. The Consul test uses the configured agent's
 * key/value HTTP API directly to set up and check state.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Norlavo.SYS.Core;

namespace Backend.Tests;

/// <summary>The test endpoints under api/SystemTest and api/test.</summary>
[Collection("backend")]
public class SystemEndpointTests
{
    private readonly BackendFactory _factory;

    public SystemEndpointTests(BackendFactory factory) => _factory = factory;

    /// <summary>A server on this machine that answers one request and hands back its path and body.</summary>
    private static (string Url, Task<string> Request) ListenOnce(string answer)
    {
        // The listener is started before returning, so its URL can be handed to the server under
        // test at once. The task ends after the first request, and the using then disposes the
        // listener.
        var url = $"http://127.0.0.1:{BackendFactory.FreePort()}/";
        var server = new HttpListener { Prefixes = { url } };
        server.Start();
        return (url, Task.Run(async () =>
        {
            using (server)
            {
                var context = await server.GetContextAsync();
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
                context.Response.Close();
                // The result is the request path, a space, then the body, so callers cut the path
                // off before parsing the body.
                return context.Request.Url.AbsolutePath + " " + body;
            }
        }));
    }

    [Fact]
    public async Task Code_generation_endpoints_give_rising_unique_codes_in_and_out_of_a_transaction()
    {
        await _factory.WithDbAsync(async db =>
        {
            // A fixed "X-" part followed by a serial padded to 3 digits makes the first code
            // X-001.
            var main = new SysCodeRuleMain { Code = "Test22", Active = true, UpdatedTime = DateTime.Now };
            db.Add(main);
            await db.SaveChangesAsync();
            db.AddRange(new SysCodeRuleDetail { SysCodeRuleMainId = main.Id, PartOrder = 1, PartType = PartType.FixedValue, PartValue = "X-" },
                new SysCodeRuleDetail { SysCodeRuleMainId = main.Id, PartOrder = 2, PartType = PartType.SerialNumber, PartValue = "1", SerialNumberLength = 3 });
            await db.SaveChangesAsync();
        });
        var client = await _factory.LoginAsync();
        Assert.Contains((await client.GetJsonAsync("api/SystemTest/ListActiveCodeRules?take=500"))["list"], r => (string)r["code"] == "Test22");
        // Without a login TestAssNum is refused, and it uses up no number, since the next code is
        // still X-001.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.CreateClient().PostAsync("api/SystemTest/TestAssNum?code=Test22", null)).StatusCode);

        var scenario = await client.PostJsonAsync("api/SystemTest/TestCodeAmbientTxScenario", new { ruleCode = "Test22", holdTxMs = 0 });
        // Both codes of the scenario come from the same counter, one drawn inside an ambient
        // transaction and one outside it.
        Assert.Equal(new[] { "X-001", "X-002" }, new[] { (string)scenario["codeInAmbientTx"], (string)scenario["codeNoTx"] });
        // Leaving the outer transaction uncompleted does not give the number back, because the
        // next call gets X-004.
        Assert.Equal("X-003", (string)(await client.PostJsonAsync("api/SystemTest/GenerateCodeInAmbientTxHold", new { ruleCode = "Test22", holdTxMs = 0, completeOuterTx = false }))["code"]);
        Assert.Equal("X-004", (string)(await client.PostJsonAsync("api/SystemTest/GenerateCodeNoTx", new { ruleCode = "Test22" }))["code"]);
        Assert.Equal("X-005", (string)await client.PostJsonAsync("api/SystemTest/TestAssNum?code=Test22", new { }));
        // A second login continues the same counter.
        Assert.Equal("X-006", (string)(await (await _factory.LoginAsync()).PostJsonAsync("api/SystemTest/SuperNum", new { }))["data"]);

        var stress = await client.PostJsonAsync("api/SystemTest/TestRedisConcurrentStress?ruleCode=Test22&concurrentCount=2&loopCount=2", new { });
        // 2 concurrent workers times 2 loops give 4 distinct codes, X-007 to X-010.
        Assert.Equal(4, (int)stress["uniqueCount"]);
        // Three more codes, X-011 to X-013, so the daily reset test starts at X-014.
        Assert.Equal(3, (int)(await client.PostJsonAsync("api/SystemTest/TestRedisStress", new { ruleCode = "Test22", loopCount = 3 }))["successCount"]);
        var daily = await client.PostJsonAsync("api/SystemTest/TestDailyReset?ruleCode=Test22&testCount=2", new { });
        // Two test rounds yield four codes in all, still continuing the counter with no reset.
        Assert.Equal(new[] { "X-014", "X-015", "X-016", "X-017" }, daily["testResults"].SelectMany(r => r["codes"]).Select(c => (string)c));
        // An unknown rule code ends in an error that names the code.
        Assert.Equal("编码规则[none]不存在或已禁用", await client.PostErrorAsync("api/SystemTest/GenerateCodeNoTx", new { ruleCode = "none" }));
    }

    [Fact]
    public async Task Redis_and_consul_self_tests_succeed_against_the_local_servers()
    {
        // These self tests are called without a login.
        var client = _factory.CreateClient();
        // A random lock key ensures no earlier lock is held, so each of the 3 loops can acquire
        // it.
        var locks = await client.PostJsonAsync("api/SystemTest/TestRedisLock?lockKey=" + Guid.NewGuid() + "&loopCount=3&lockTimeoutMs=1000", new { });
        Assert.Equal(3, (int)locks["lockAcquireSuccessCount"]);
        Assert.Equal(5, (int)(await client.PostJsonAsync("api/SystemTest/TestRedisBasicOps?loopCount=5", new { }))["getSuccessCount"]);
        var connection = await client.PostJsonAsync("api/SystemTest/TestRedisConnection", new { });
        Assert.Equal("成功", (string)connection["readTest"]);
        Assert.True((bool)connection["pingLatency"]);

        // Consul is reached through its HTTP key/value API under the configured address.
        var consul = new HttpClient { BaseAddress = new Uri(Furion.App.Configuration["ConsulAddress"] + "/v1/kv/") };
        // A random key under the prefix the endpoint reads, which the endpoint is asked to delete.
        var other = "meldetor/erp/" + Guid.NewGuid();
        await consul.PutAsync(other, new StringContent("x"));
        var answer = (string)await client.PostJsonAsync($"api/SystemTest/TestConsul?fileName=meldetor/erp&deleteName={other}", new { });
        Assert.EndsWith("key：meldetor/erp/login.json;value:{\"username\":\"admin\",\"password\":\"<password>\"}", answer);
        // A 404 after the call shows the endpoint removed the key.
        Assert.Equal(HttpStatusCode.NotFound, (await consul.GetAsync(other)).StatusCode);
    }

    [Fact]
    public async Task Case_rule_email_open_api_and_shape_test_endpoints_answer()
    {
        var client = await _factory.LoginAsync();
        // Case rules are stored under the login's tenant so the endpoint sees them.
        var tenant = (long)(await client.GetJsonAsync("api/Auth/GetLoginUser"))["tenantId"];
        long rule = 0;
        await _factory.WithDbAsync(async db =>
        {
            var caseRule = new SysCaseRule { Name = "箱规", TenantId = tenant };
            db.Add(caseRule);
            await db.SaveChangesAsync();
            rule = caseRule.Id;
            db.AddRange(new SysCaseRuleDetail { SysCaseRuleId = rule, ConversionFactor = 6, CaseName = "箱", TenantId = tenant });
            await db.SaveChangesAsync();
        });
        // 2 cases under a rule with conversion factor 6 give 12.
        Assert.Equal(12m, (decimal)(await client.PostJsonAsync("api/SystemTest/TestCaseRule", new[] { new { Item1 = rule, Item2 = 2m } }))[0]["num"]);

        var (url, request) = ListenOnce("{\"received\":true}");
        // Writing the OpenApi entry into configuration sends the endpoint's outbound call to the
        // local listener.
        Furion.App.Configuration["OpenApi:REDSHAP008"] = url + "REDSHAP008";
        Assert.Equal("{\"received\":true}", (string)await client.PostJsonAsync("api/SystemTest/TestOpenApi", new { }));
        // The listener saw the REDSHAP008 path and a JSON body starting with the order number the
        // endpoint sends.
        Assert.StartsWith("/REDSHAP008 {\"OrderFormNo\":\"DY24060700019\"", await request);
        Assert.Equal("当前出库单还有未下架的箱号,,,,,,,,", (string)(await client.PostJsonAsync("api/SystemTest/TestOpenApi2", new { }))["message"]);
        // NoReturn gives an empty body, which reads as null.
        Assert.Null(await client.PostJsonAsync("api/SystemTest/NoReturn", new { rows = new object[0], total = 0 }));
    }

    [Fact]
    public async Task Test_service_stores_a_notice_keeps_its_gates_and_resets_the_cache_only_with_todays_date()
    {
        var client = _factory.CreateClient();
        // Counts notice recipients for a fixed user id before and after ttt, to show that ttt
        // stores one notice for that user.
        async Task<int> Recipients() { var count = 0; await _factory.WithDbAsync(async db => count = await db.Set<SysNoticeUser>().CountAsync(u => u.UserId == 548999839907909)); return count; }
        var before = await Recipients();
        // ttt answers with an error message, yet the notice and its recipient row are kept.
        Assert.Equal("审核失败", (string)(await client.GetJsonAsync("api/test/ttt"))["message"]);
        Assert.Equal(before + 1, await Recipients());
        await _factory.WithDbAsync(async db => Assert.Equal("xxx", (await db.Set<SysNotice>().OrderByDescending(n => n.Id).FirstAsync()).Title));

        var admin = await _factory.LoginAsync();
        // Without a login every gated endpoint, reset included, answers 401.
        foreach (var gated in new[] { "aaa?password=x", "bbb?mid=1&password=x", "ccc?password=x", "ggg", "reset?p=" + DateTime.Now.ToString("yyyy-MM-dd") })
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/test/" + gated)).StatusCode);
        foreach (var gated in new[] { "aaa?password=x", "bbb?mid=1&password=x", "ccc?password=x" })
            Assert.Null(await admin.GetJsonAsync("api/test/" + gated));
        // ddd returns the server's current time, checked to within a minute either way.
        Assert.InRange(DateTime.Parse((string)await client.GetJsonAsync("api/test/ddd")), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        var temp = (string)await client.GetJsonAsync("api/test/eee");
        // eee and fff return the same value.
        Assert.Equal(temp, (string)await client.GetJsonAsync("api/test/fff"));

        await RedisHelper.SetAsync("reset_probe", "1");
        // A date other than today is refused, and Redis is left as it was.
        Assert.Equal("接口失效", (string)await admin.GetJsonAsync("api/test/reset?p=" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")));
        Assert.True(await RedisHelper.ExistsAsync("reset_probe"));
        // Today's date clears the cache, including the probe key.
        Assert.StartsWith("清空了：", (string)await admin.GetJsonAsync("api/test/reset?p=" + DateTime.Now.ToString("yyyy-MM-dd")));
        Assert.False(await RedisHelper.ExistsAsync("reset_probe"));

        // A new login is taken after the cache reset.
        admin = await _factory.LoginAsync();
        // An ASN number rule with no date part and 3 digits makes ggg's next number ASN001.
        await admin.PostJsonAsync("api/SysAssNum/add", new { code = "ASNOrder_Code", name = "入库单", numod = "nodate", nupre = "ASN", nulen = 3 });
        Assert.Equal("ASN001", (string)await admin.GetJsonAsync("api/test/ggg"));

        var (url, request) = ListenOnce("printed");
        // The print URL in configuration points at the listener.
        Furion.App.Configuration["WmsHttp:PrintUrl"] = url + "print";
        Assert.Equal("printed", (string)await client.GetJsonAsync("api/test/TestPrint"));
        // The listener's result starts with "/print ", which is cut off before the JSON body is
        // parsed.
        Assert.StartsWith("TestDemo_test.btw_Demo", (string)JObject.Parse((await request)["/print ".Length..])["FileName"]);
    }
}
