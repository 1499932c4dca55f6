/*
 * Tests the log query endpoints end to end. Each test logs in through the shared BackendFactory,
 * writes log records directly with LogHelper.WriteLog or the audit service, and then reads them
 * back through the paging APIs. Every test tags its rows with a fresh GUID (account, key,
 * interface code or business) and filters on it, so rows from other tests in the same database do
 * not change the counts. Rows are expected newest first by creation time.
 */
using Microsoft.Extensions.DependencyInjection;
using NLogUtilityTool;
using NLogUtilityTool.Dto;
using Norlavo.SYS.Application;
using Norlavo.SYS.Core.Entity.Log;
using Norlavo.SYS.Core.Enum;

namespace Backend.Tests;

/// <summary>
/// The "backend" collection gives every test class here one shared BackendFactory host and
/// database, and xUnit runs the tests of one collection one after another.
/// </summary>
[Collection("backend")]
public class LogTests
{
    private readonly BackendFactory _factory;

    public LogTests(BackendFactory factory) => _factory = factory;

    [Fact]
    public async Task Request_log_page_applies_two_filters_and_the_range_newest_first()
    {
        var client = await _factory.LoginAsync();
        // The dashless GUID used as the account makes these four rows the only ones that match the
        // filters below.
        var account = Guid.NewGuid().ToString("N");
        for (var day = 1; day <= 4; day++)
            LogHelper.WriteLog(new SystemRequestLog { Account = account, Success = day != 2, Url = "/a", CreateTime = new DateTime(2026, 3, day) });

        // A pageSize of 1 with two matches gives totalRows 2 and totalPage 2. The first page holds
        // day 3 because rows come newest first, and day 4 falls after the end date.
        var page = await client.PostJsonAsync("api/SystemLog/SystemRequestLogPage", new { pageNo = 1, pageSize = 1, account, success = true, searchBeginTime = "2026-03-01", searchEndTime = "2026-03-03" });
        Assert.Equal(2, (int)page["totalRows"]);
        Assert.Equal(2, (int)page["totalPage"]);
        Assert.Equal("2026-03-03 00:00:00", (string)page["rows"][0]["createTime"]);

        // All four rows come back, so neither a begin time without an end time nor an empty name
        // narrows the query.
        page = await client.PostJsonAsync("api/SystemLog/SystemRequestLogPage", new { pageNo = 1, pageSize = 10, account, name = "", searchBeginTime = "2026-03-03" });
        Assert.Equal(4, (int)page["totalRows"]);
    }

    [Fact]
    public async Task The_other_log_pages_filter_by_their_fields()
    {
        var client = await _factory.LoginAsync();
        var key = Guid.NewGuid().ToString("N");
        LogHelper.WriteLog(new SystemExceptionLog { Account = key, ExceptionName = "E" });
        LogHelper.WriteLog(new SystemChangeLog { TableName = key, ChangeType = "U" });
        LogHelper.WriteLog(new ApiLog { OrderNum = key });
        LogHelper.WriteLog(new DataHubApiLog { OrderNum = key, PostData = "a long body", SuccessFlag = "Y" });
        LogHelper.WriteLog(new EmailLog { From = key, To = "to@x", Subject = "s" });
        LogHelper.WriteLog(new EmailLog { From = key, To = "other@x", Subject = "s" });

        Assert.Equal(1, (int)(await client.PostJsonAsync("api/SystemLog/SystemExceptionLogPage", new { pageNo = 1, pageSize = 10, account = key, exceptionName = "E" }))["totalRows"]);
        Assert.Equal(1, (int)(await client.PostJsonAsync("api/SystemLog/SystemChangeLogPage", new { pageNo = 1, pageSize = 10, tableName = key }))["totalRows"]);
        Assert.Equal(1, (int)(await client.PostJsonAsync("api/SystemLog/ApiLogPage", new { pageNo = 1, pageSize = 10, orderNum = key }))["totalRows"]);
        // The filter value "long" matches the stored body "a long body", so post data is matched
        // on a contained substring.
        Assert.Equal(1, (int)(await client.PostJsonAsync("api/SystemLog/DataHubApiLogPage", new { pageNo = 1, pageSize = 10, orderNum = key, postData = "long" }))["totalRows"]);
        // The only DataHub row has flag Y, so filtering on N must return nothing.
        Assert.Equal(0, (int)(await client.PostJsonAsync("api/SystemLog/DataHubApiLogPage", new { pageNo = 1, pageSize = 10, orderNum = key, successFlag = "N" }))["totalRows"]);
        var mail = await client.PostJsonAsync("api/SystemLog/EmailLogPage", new { pageNo = 1, pageSize = 10, from = key, to = "to@x" });
        Assert.Equal(1, (int)mail["totalRows"]);
        // This email was written without a CreateTime, yet its row has a non-default one, so the
        // creation time is set when the log is stored.
        Assert.NotEqual(default, (DateTime)mail["rows"][0]["createTime"]);
    }

    [Fact]
    public async Task Api_log_conditions_apply_their_operators_and_skip_a_bad_field()
    {
        var client = await _factory.LoginAsync();
        var code = Guid.NewGuid().ToString("N");
        LogHelper.WriteLog(new ApiLog { InterfaceCode = code, OrderNum = "SO-1", CreateTime = new DateTime(2026, 1, 1) });
        LogHelper.WriteLog(new ApiLog { InterfaceCode = code, OrderNum = "SO-2", CreateTime = new DateTime(2026, 1, 5) });
        LogHelper.WriteLog(new ApiLog { InterfaceCode = code, OrderNum = "XO-3", CreateTime = new DateTime(2026, 1, 9) });

        // This helper always puts an EQ condition on this test's interface code in front of the
        // given conditions. It returns the order numbers in page order.
        async Task<List<string>> Orders(params object[] conditions)
        {
            var page = await client.PostJsonAsync("api/InterfaceApiLog/Page", new { pageNo = 1, pageSize = 10, searchParameters = conditions.Prepend(new { field = "interfaceCode", op = "EQ", value = code }) });
            return page["rows"].Select(r => (string)r["orderNum"]).ToList();
        }

        // An unknown field name is skipped instead of failing the query, so all three rows are
        // returned, newest first.
        Assert.Equal(new[] { "XO-3", "SO-2", "SO-1" }, await Orders(new { field = "bad field", op = "EQ", value = "x" }));
        // GE is inclusive and LT is exclusive, so the range from 2 January up to 9 January keeps
        // only the row of 5 January.
        Assert.Equal(new[] { "SO-2" }, await Orders(new { field = "createTime", op = "GE", value = "2026-01-02" }, new { field = "createTime", op = "LT", value = "2026-01-09" }));
        Assert.Equal(new[] { "XO-3", "SO-1" }, await Orders(new { field = "orderNum", op = "NOT_EQUAL", value = "SO-2" }));
        // RIGHT_LIKE with SO matches values that start with SO. LEFT_LIKE with 3, on the next
        // line, matches values that end in 3.
        Assert.Equal(new[] { "SO-2", "SO-1" }, await Orders(new { field = "orderNum", op = "RIGHT_LIKE", value = "SO" }));
        Assert.Equal(new[] { "XO-3" }, await Orders(new { field = "orderNum", op = "LEFT_LIKE", value = "3" }));
        Assert.Equal(new[] { "XO-3" }, await Orders(new { field = "orderNum", op = "NOT_LIKE", value = "SO" }));
    }

    [Fact]
    public async Task Audit_log_stores_the_current_user_and_pages_by_conditions()
    {
        var client = await _factory.LoginAsync();
        Assert.Equal("ok", (string)await client.PostJsonAsync("api/AuditLog/test", new { eventType = 1 }));
        var business = Guid.NewGuid().ToString("N");
        // The caller sets no user or tenant here; both are checked later on the stored row.
        await client.PostJsonAsync("api/AuditLog/log", new { eventType = 2, business, description = "d", afterEntity = new { name = "b" } });

        // Audit paging spells the operator Equal, while interface log paging uses EQ.
        var page = await client.PostJsonAsync("api/AuditLog/Page", new { pageNo = 1, pageSize = 10, searchParameters = new[] { new { field = "business", op = "Equal", value = business }, new { field = "eventType", op = "Equal", value = "2" } } });
        var row = page["rows"].Single();
        // The user name and tenant come from the logged-in caller, and the anonymous afterEntity
        // is stored as serialized JSON that contains "b".
        Assert.Equal("superadmin", (string)row["opUserName"]);
        Assert.NotEqual(0, (long)row["tenantId"]);
        Assert.Contains("\"b\"", (string)row["afterEntity"]);
    }

    [Fact]
    public async Task SaveLogAsync_describes_each_event_type_and_its_changes()
    {
        var client = await _factory.LoginAsync();
        var business = Guid.NewGuid().ToString("N");
        using (var scope = _factory.Services.CreateScope())
        {
            var audit = scope.ServiceProvider.GetRequiredService<IAuditLogService>();
            // Each call uses a different event type under one business key, so the rows can later
            // be keyed by event type.
            await audit.SaveLogAsync(new AuditLogDto<object> { EventType = EventTypeEnum.Add, Business = business, Entity = new { Name = "张三" } });
            await audit.SaveLogAsync(new AuditLogDto<object> { EventType = EventTypeEnum.Edit, Business = business, Description = "Name:a->b" });
            await audit.SaveLogAsync(new AuditLogDto<object> { EventType = EventTypeEnum.Del, Business = business, Entity = new { Name = "李四" }, BeforeExp = "用户" });
            await audit.SaveLogAsync(new AuditLogDto<object> { EventType = EventTypeEnum.Batchedit, Business = business, ChangeAdd = "r1", ChangeDel = "r2" });
            await audit.SaveLogAsync(new AuditLogDto<object> { EventType = EventTypeEnum.CustomEvent, Business = business, Description = "重置" });
        }

        var page = await client.PostJsonAsync("api/AuditLog/Page", new { pageNo = 1, pageSize = 10, searchParameters = new[] { new { field = "business", op = "Equal", value = business } } });
        // ToDictionary would throw if two rows shared an event type. The keys 1, 2, 3, 5 and 6
        // correspond to Add, Edit, Del, Batchedit and CustomEvent, as the assertions read them.
        var rows = page["rows"].ToDictionary(r => (int)r["eventType"]);
        // For Add, the description is the event label, a colon and the entity's Name, and the Name
        // is also copied to changAdd.
        Assert.Equal("新增:张三", (string)rows[1]["description"]);
        Assert.Equal("张三", (string)rows[1]["changAdd"]);
        // Edit and CustomEvent follow the same pattern with Description in place of the Name.
        Assert.Equal("编辑:Name:a->b", (string)rows[2]["description"]);
        // For Del, changDel joins BeforeExp and the entity's Name with a dash.
        Assert.Equal("用户-李四", (string)rows[3]["changDel"]);
        // For Batchedit, the description lists the added, edited and deleted parts, each ending
        // with a semicolon. The edit part is empty because no edit text was given.
        Assert.Equal("批量编辑:添加:r1;编辑:;删除:r2;", (string)rows[5]["description"]);
        Assert.Equal("自定义事件:重置", (string)rows[6]["description"]);
    }
}
