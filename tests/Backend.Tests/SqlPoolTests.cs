/*
 * Exercises the SQL-template pool and its execution log over HTTP. Each test creates its own
 * MySQL-style table through the app's DbContext. TemplatesAsync then registers an INSERT and an
 * UPDATE template on that table. The tests preview and run generated statements, check that an
 * update without a condition is refused, and read the resulting log rows back. The table and
 * column comments written in the DDL are what the table and field info endpoints must return.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Norlavo.SYS.Core;

namespace Backend.Tests;

[Collection("backend")]
public class SqlPoolTests
{
    private readonly BackendFactory _factory;

    public SqlPoolTests(BackendFactory factory) => _factory = factory;

    /// <summary>A table of its own for the generated SQL, and an INSERT and an UPDATE template on it.</summary>
    private async Task<(string Table, long Insert, long Update)> TemplatesAsync(HttpClient client)
    {
        // Eight hex characters of a new GUID make the table name unique per call, so filters by
        // table name see only this test's templates and log rows.
        var table = "demo_" + Guid.NewGuid().ToString("N")[..8];
        using (var scope = _factory.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<DefaultDbContext>().Database.ExecuteSqlRawAsync(
                $"CREATE TABLE {table} (Id BIGINT PRIMARY KEY, Name VARCHAR(50) COMMENT '名称', Qty INT, Tags VARCHAR(200), ExtendField LONGTEXT) COMMENT '演示'");
        // sqlType 1 is the insert template, here with Qty taken from a SELECT (valueType 2).
        // sqlType 0 is the update template, added with a condition on Name because one is
        // required.
        await client.PostJsonAsync("api/sysExeSqlPool/add", new { sqlActionName = table + "新增", sqlType = 1, tableName = table, fieldSql = new[] { new { fieldName = "Qty", dataType = 1, valueType = 2, fieldValue = "SELECT 5" } } });
        await client.PostJsonAsync("api/sysExeSqlPool/add", new { sqlActionName = table + "修改", sqlType = 0, tableName = table, whereSql = new[] { new { betweenType = 1, data = new[] { new { fieldName = "Name", dataType = 2, judgeType = 1, judgeSymbol = 1 } } } } });
        var page = await client.PostJsonAsync("api/sysExeSqlPool/page", new { pageNo = 1, pageSize = 10, tableName = table });
        var rows = page["rows"].ToList();
        // Single throws unless exactly one template of each type exists for the table, which holds
        // because the table is new.
        return (table, (long)rows.Single(r => (int)r["sqlType"] == 1)["id"], (long)rows.Single(r => (int)r["sqlType"] == 0)["id"]);
    }

    /// <summary>
    /// Builds one condition group whose only entry compares Name for equality with the given value.
    /// This is the shape getExecuteSQL and executeSQL take as whereSql.
    /// </summary>
    private static object Where(string name) => new[] { new { betweenType = 1, data = new[] { new { fieldName = "Name", dataType = 2, judgeType = 1, judgeSymbol = 1, whereValue = name } } } };

    [Fact]
    public async Task Templates_are_kept_and_an_update_without_a_condition_is_refused()
    {
        var client = await _factory.LoginAsync();
        var (table, insert, update) = await TemplatesAsync(client);
        // An update template added without whereSql is refused with the server's message.
        Assert.Equal("修改sql必须要有筛选条件", await client.PostErrorAsync("api/sysExeSqlPool/add", new { sqlActionName = "x", sqlType = 0, tableName = table }));
        // Filtering the page by SqlType 1 must leave only the insert template.
        var byType = await client.PostJsonAsync("api/sysExeSqlPool/page", new { pageNo = 1, pageSize = 10, tableName = table, searchParameters = new[] { new { field = "SqlType", value = "1" } } });
        Assert.Equal(insert, (long)byType["rows"].Single()["id"]);

        await client.PostJsonAsync("api/sysExeSqlPool/edit", new { id = insert, sqlActionName = "改名", sqlType = 1, tableName = table });
        Assert.Equal("改名", (string)(await client.PostJsonAsync("api/sysExeSqlPool/detail", new { id = insert }))["sqlActionName"]);
        await client.PostJsonAsync("api/sysExeSqlPool/delete", new { id = insert });
        // After delete, the template no longer appears in the unfiltered list.
        Assert.DoesNotContain(await client.PostJsonAsync("api/sysExeSqlPool/list", new { }), r => (long)r["id"] == insert);

        // The table comment and the column comment from the DDL come back as value entries, keyed
        // by table or field name.
        Assert.Equal("演示", (string)(await client.GetJsonAsync($"api/sysExeSqlPool/getSaasTableInfo?tableName={table}")).Single()["value"]);
        Assert.Contains(await client.GetJsonAsync($"api/sysExeSqlPool/getSaasFieldInfo?tableName={table}"), f => (string)f["key"] == "Name" && (string)f["value"] == "名称");
        // Without tableName the endpoint answers with an error, so the raw body is parsed to read
        // its message field.
        Assert.Equal("请选择表名称", (string)JToken.Parse(await (await client.GetAsync("api/sysExeSqlPool/getSaasFieldInfo")).Content.ReadAsStringAsync())["message"]);
    }

    [Fact]
    public async Task Generated_insert_and_update_are_previewed_run_and_logged()
    {
        var client = await _factory.LoginAsync();
        var (table, insert, update) = await TemplatesAsync(client);
        // The last field is flagged as an extend field, not a column of its own. The preview below
        // shows it written into ExtendField, next to an Id the server supplies.
        var fields = new object[]
        {
            new { fieldName = "Name", dataType = 2, valueType = 1, fieldValue = "O'Ring" },
            new { fieldName = "Qty", dataType = 1, valueType = 2, fieldValue = "SELECT 6" },
            new { fieldName = "Tags", dataType = 3, valueType = 1, fieldValue = "a,b" },
            new { fieldName = "color", dataType = 2, valueType = 1, fieldValue = "red", isExtendField = true },
        };
        var preview = await client.PostJsonAsync("api/sysExeSqlPool/getExecuteSQL", new { id = insert, fieldSql = fields });
        // Values are bound as parameters @p0 to @p4 in column order, so the apostrophe in O'Ring
        // never appears in the SQL text.
        Assert.Equal($"INSERT INTO {table} (`Name`,`Qty`,`Tags`,`Id`,`ExtendField`) VALUES(@p0,@p1,@p2,@p3,@p4)", (string)preview["sqlStr"]);
        Assert.True((bool)(await client.PostJsonAsync("api/sysExeSqlPool/executeSQL", new { id = insert, fieldSql = fields }))["isSuccessful"]);

        // A null fieldValue for Tags still yields a SET entry bound to a parameter.
        var setQty = new[] { new { fieldName = "Qty", dataType = 1, valueType = 1, fieldValue = "9" }, new { fieldName = "Tags", dataType = 3, valueType = 1, fieldValue = (string)null } };
        preview = await client.PostJsonAsync("api/sysExeSqlPool/getExecuteSQL", new { id = update, fieldSql = setQty, whereSql = Where("O'Ring") });
        // The Name condition becomes the third parameter, and the doubled space after WHERE is
        // part of the expected text.
        Assert.Equal($"UPDATE {table} SET `Qty` = @p0,`Tags` = @p1 WHERE  (`Name` = @p2) ", (string)preview["sqlStr"]);
        Assert.Equal(1, (int)preview["impactRow"]);
        // impactData holds the matched row as JSON. Tags, stored from "a,b" with dataType 3, reads
        // back as the string ["a","b"].
        Assert.Contains("\"Qty\":5,\"Tags\":\"[\\\"a\\\",\\\"b\\\"]\"", (string)preview["impactData"]);
        var byColor = new[] { new { betweenType = 1, data = new[] { new { fieldName = "color", dataType = 2, judgeType = 1, judgeSymbol = 1, whereValue = "red", isExtendField = true } } } };
        // A condition on the extend field color also matches the single inserted row.
        Assert.Equal(1, (int)(await client.PostJsonAsync("api/sysExeSqlPool/getExecuteSQL", new { id = update, fieldSql = setQty, whereSql = byColor }))["impactRow"]);
        Assert.Equal(1, (int)(await client.PostJsonAsync("api/sysExeSqlPool/executeSQL", new { id = update, fieldSql = setQty, whereSql = Where("O'Ring") }))["impactRow"]);
        // Running the update template without whereSql is refused.
        Assert.Equal("为防止误操作，修改数据必须有筛选条件", await client.PostErrorAsync("api/sysExeSqlPool/executeSQL", new { id = update, fieldSql = setQty }));

        var log = await client.PostJsonAsync("api/sysexecsql/page", new { pageNo = 1, pageSize = 10, sqlActionName = table });
        // Only the two executeSQL runs are logged; the three previews add no log rows.
        Assert.Equal(2, (int)log["totalRows"]);
        // The log keeps the parameterised text, plus a description that names the executing
        // account and quotes that text.
        Assert.Contains(log["rows"], r => (string)r["sqlText"] == $"UPDATE {table} SET `Qty` = @p0,`Tags` = @p1 WHERE  (`Name` = @p2) " && (string)r["sqlExeDesc"] == $"superadmin(superadmin)执行了sql语句【{r["sqlText"]}】");
    }

    [Fact]
    public async Task The_sql_log_is_kept_and_batches_and_dynamic_updates_run_and_are_logged()
    {
        var client = await _factory.LoginAsync();
        var (table, insert, update) = await TemplatesAsync(client);
        // execSql runs a batch of raw statements. The insert gives Qty 1, and the update raises it
        // to 2.
        await client.PostJsonAsync("api/sysexecsql/execSql", new { id = update, sqlList = new[] { $"INSERT INTO {table} (Id, Name, Qty) VALUES (1, 'a', 1)", $"UPDATE {table} SET Qty = Qty + 1" } });
        // dynamicexecSql builds an UPDATE from key/value pairs. Qty 2 falls within "2,3" and Name
        // is 'a', so the row is renamed.
        await client.PostJsonAsync("api/sysexecsql/dynamicexecSql", new
        {
            id = update,
            updateList = new[] { new { groupindex = 1, updatesqlInfo = "改名", updatesqllist = new[] { new { key = "Name", value = "O'Brien" } }, wheresqllist = new[] { new { cOperator = "=", key = "Name", value = "a" }, new { cOperator = "in", key = "Qty", value = "2,3" } } } }
        });
        var page = await client.PostJsonAsync("api/sysexecsql/page", new { pageNo = 1, pageSize = 10, sqlActionName = table });
        // Three log rows are expected: the two batch statements and the dynamic update.
        Assert.Equal(3, (int)page["totalRows"]);
        var row = page["rows"].First(r => ((string)r["sqlText"]).StartsWith("UPDATE " + table + " SET Name"));
        // In the dynamic update only the SET value is a parameter; the WHERE values are written
        // into the text as given.
        Assert.Equal($"UPDATE {table} SET Name = @p0 WHERE  Name = 'a'  and Qty in (2,3) ", (string)row["sqlText"]);
        // Reading the row directly shows that O'Brien, bound through @p0, was stored with its
        // apostrophe intact.
        await _factory.WithDbAsync(async db => Assert.Equal("O'Brien", await db.Database.SqlQueryRaw<string>($"SELECT Name AS Value FROM {table} WHERE Id = 1").SingleAsync()));
        // The log row is tied to the template id passed as id, and the group's updatesqlInfo
        // became its remark, as checked next.
        Assert.Equal(update, (long)row["sqlActionId"]);

        var id = (long)row["id"];
        Assert.Equal("改名", (string)(await client.PostJsonAsync("api/sysexecsql/detail", new { id }))["remark"]);
        await client.PostJsonAsync("api/sysexecsql/edit", new { id, sqlActionId = update, remark = "已核对" });
        Assert.Equal("已核对", (string)(await client.PostJsonAsync("api/sysexecsql/detail", new { id }))["remark"]);
        // Editing id 1, which has no log row, is refused.
        Assert.Equal("记录不存在或不能删除自己", await client.PostErrorAsync("api/sysexecsql/edit", new { id = 1 }));
        await client.PostJsonAsync("api/sysexecsql/add", new { sqlActionId = update, sqlText = "SELECT 1" });
        await client.PostJsonAsync("api/sysexecsql/delete", new { id });
        var list = await client.PostJsonAsync("api/sysexecsql/list", new { });
        Assert.DoesNotContain(list, r => (long)r["id"] == id);
        // The manually added log row is listed, while the deleted one is gone.
        Assert.Contains(list, r => (string)r["sqlText"] == "SELECT 1");
    }
}
