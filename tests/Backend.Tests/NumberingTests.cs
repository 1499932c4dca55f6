/*
 * Tests the two numbering schemes and the case rules. The SysAssNum endpoints keep simple rules in
 * which numod picks a date part that goes before a padded serial. The SysCodeRuleMain endpoints
 * build codes from ordered rule detail parts. The case rule service multiplies a quantity by each
 * packing factor. Rules get a random code and are created through the API or written directly with
 * WithDbAsync. A new period is simulated by rewriting stored dates with raw SQL between two calls.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Norlavo.SYS.Application.Service.Basic;
using Norlavo.SYS.Core;

namespace Backend.Tests;

[Collection("backend")]
public class NumberingTests
{
    private readonly BackendFactory _factory;

    public NumberingTests(BackendFactory factory) => _factory = factory;

    /// <summary>
    /// The first ten hex characters of a new GUID serve as a rule code, so each test and each
    /// helper call works on its own rule.
    /// </summary>
    private static string Unique() => Guid.NewGuid().ToString("N")[..10];

    [Fact]
    public async Task Number_rules_are_added_paged_edited_and_deleted()
    {
        var client = await _factory.LoginAsync();
        var code = Unique();
        await client.PostJsonAsync("api/SysAssNum/add", new { code, name = "单据", numod = "nodate", nulen = 3 });
        var page = await client.GetJsonAsync($"api/SysAssNum/page?code={code}&PageNo=1&PageSize=10");
        var id = (long)page["rows"].Single()["id"];
        // A newly added rule comes back with nflag set.
        Assert.True((bool)page["rows"][0]["nflag"]);

        await client.PostJsonAsync("api/SysAssNum/edit", new { id, code, notes = "备注" });
        Assert.Equal("备注", (string)(await client.GetJsonAsync($"api/SysAssNum/detail?Id={id}"))["notes"]);
        // Id 1 names no rule, so the edit is refused with the not-found message.
        Assert.Equal("更新的数据不存在", await client.PostErrorAsync("api/SysAssNum/edit", new { id = 1, code }));
        await client.PostJsonAsync("api/SysAssNum/delete", new { id });
        Assert.DoesNotContain(await client.GetJsonAsync("api/SysAssNum/list"), r => (long)r["id"] == id);
    }

    [Fact]
    public async Task Next_numbers_follow_each_numod_and_restart_when_the_period_changes()
    {
        var client = await _factory.LoginAsync();
        // Adds a new rule for the given numod with prefix P and length 3, fetches two numbers and
        // joins them with "|". When cudat is given, it overwrites the stored cudat between the two
        // calls so that the second call falls in another period.
        async Task<string> Next(string numod, string str = "", string cudat = null)
        {
            var code = Unique();
            await client.PostJsonAsync("api/SysAssNum/add", new { code, numod, nupre = "P", nulen = 3 });
            var first = (string)await client.GetJsonAsync($"api/SysAssNum/GetCodedInfo?code={code}&str={str}");
            if (cudat != null) await _factory.WithDbAsync(db => db.Database.ExecuteSqlRawAsync("UPDATE sys_ass_num SET cudat = {0} WHERE code = {1}", cudat, code));
            return first + "|" + (string)await client.GetJsonAsync($"api/SysAssNum/GetCodedInfo?code={code}&str={str}");
        }
        var now = DateTime.Now;
        // With nodate the serial follows the prefix directly; each date mode puts today's date in
        // its format between the prefix and the serial.
        Assert.Equal("P001|P002", await Next("nodate"));
        Assert.Equal($"P{now:yyyyMMdd}001|P{now:yyyyMMdd}002", await Next("yyyymmdd"));
        Assert.Equal($"P{now:yyMMdd}001|P{now:yyMMdd}002", await Next("yymmdd"));
        Assert.Equal($"P{now:yyyyMM}001|P{now:yyyyMM}002", await Next("yyyymm"));
        Assert.Equal($"P{now:yyMM}001|P{now:yyMM}002", await Next("yymm"));
        // With yymmxx, the str argument goes after the year and month and before the serial.
        Assert.Equal($"P{now:yyMM}X001|P{now:yyMM}X002", await Next("yymmxx", "X"));
        Assert.Equal($"P{now:yy}001|P{now:yy}002", await Next("yy"));
        Assert.Equal("P001|P002", await Next("resetnodatebydya"));
        // When the stored cudat is a past day, the second number restarts at 001.
        Assert.Equal($"P{now:yyyyMMdd}001|P{now:yyyyMMdd}001", await Next("yyyymmdd", cudat: "20000101"));
        // yyyymmdd-m keeps counting while cudat is in the current month (here its first day), and
        // it restarts when cudat is in an earlier month.
        Assert.Equal($"P{now:yyyyMMdd}001|P{now:yyyyMMdd}002", await Next("yyyymmdd-m", cudat: now.ToString("yyyyMM") + "01"));
        Assert.Equal($"P{now:yyyyMMdd}001|P{now:yyyyMMdd}001", await Next("yyyymmdd-m", cudat: "20000101"));
        // uuid ignores the prefix and yields two numbers of at least fifteen digits each.
        Assert.Matches("^\\d{15,}\\|\\d{15,}$", await Next("uuid"));
        // GetAsync reads the raw reply, because an unknown code fails and the test reads the
        // refusal text from the body's message.
        var refused = await client.GetAsync("api/SysAssNum/GetCodedInfo?code=nope");
        Assert.Equal("未配置该编码规则[nope],请配置后再进行后续操作！", (string)JToken.Parse(await refused.Content.ReadAsStringAsync())["message"]);
    }

    /// <summary>A rule of the given parts (type, value, length, reset) and its code.</summary>
    private async Task<string> RuleAsync(bool active, params (PartType Type, string Value, int Length, SerialResetType Reset)[] parts)
    {
        var code = Unique();
        await _factory.WithDbAsync(async db =>
        {
            // The main row is saved first so that its generated Id can go on each detail. Details
            // get PartOrder 1, 2, 3… in the order the parts are passed.
            var main = new SysCodeRuleMain { Code = code, Active = active };
            db.Add(main);
            await db.SaveChangesAsync();
            var order = 0;
            foreach (var part in parts)
                db.Add(new SysCodeRuleDetail { SysCodeRuleMainId = main.Id, PartOrder = ++order, PartType = part.Type, PartValue = part.Value, SerialNumberLength = part.Length, SerialResetType = part.Reset });
            await db.SaveChangesAsync();
        });
        return code;
    }

    [Fact]
    public async Task Code_rules_join_fixed_text_date_and_serials_and_refuse_unknown_or_inactive_rules()
    {
        var client = await _factory.LoginAsync();
        // The parts join in this order: fixed text, the year and month, a four-digit serial from 1
        // that resets monthly, and a three-character part seeded with 1000.
        var rule = await RuleAsync(true, (PartType.FixedValue, "SO-", 0, SerialResetType.None), (PartType.DateTime, "yyMM", 0, SerialResetType.None),
            (PartType.SerialNumber, "1", 4, SerialResetType.Month), (PartType.SerialNumberToBinary, "1000", 3, SerialResetType.None));
        var month = DateTime.Now.ToString("yyMM");
        Assert.Equal($"SO-{month}00010Z8", (string)await client.PostJsonAsync($"api/SysCodeRuleMain/GenerateCode?ruleCode={rule}", new { }));
        // GenerateCodes with count 2 continues the same counters, giving serials 0002 and 0003.
        // The last part steps from 0Z8 to 0Z9 and then 0ZA, running past 9 into letters.
        var codes = await client.PostJsonAsync($"api/SysCodeRuleMain/GenerateCodes?ruleCode={rule}&count=2", new { });
        Assert.Equal(new[] { $"SO-{month}00020Z9", $"SO-{month}00030ZA" }, codes.Select(c => (string)c));

        var inactive = await RuleAsync(false, (PartType.FixedValue, "X", 0, SerialResetType.None));
        // An inactive rule and an unknown code get the same refusal.
        Assert.Equal($"编码规则[{inactive}]不存在或已禁用", await client.PostErrorAsync($"api/SysCodeRuleMain/GenerateCode?ruleCode={inactive}", new { }));
        Assert.Equal("编码规则[nope]不存在或已禁用", await client.PostErrorAsync("api/SysCodeRuleMain/GenerateCode?ruleCode=nope", new { }));
    }

    [Fact]
    public async Task Serials_restart_in_a_new_period_and_a_serial_name_counts_per_rule()
    {
        var client = await _factory.LoginAsync();
        // A null serialName interpolates as an empty query value.
        async Task<string> Generate(string rule, string serialName = null)
            => (string)await client.PostJsonAsync($"api/SysCodeRuleMain/GenerateCode?ruleCode={rule}&serialName={serialName}", new { });
        var daily = await RuleAsync(true, (PartType.SerialNumber, "1", 3, SerialResetType.Day));
        Assert.Equal("001", await Generate(daily));
        Assert.Equal("002", await Generate(daily));
        // Renames the stored daily serials from today's yyyyMMdd to 20000101 and sets their last
        // reset date back to 2000. The next statement ages the detail rows in the same way, so the
        // following call sees a new day and restarts at 001.
        await _factory.WithDbAsync(db => db.Database.ExecuteSqlRawAsync(
            "UPDATE SysCodeRuleSerial SET SerialName = REPLACE(SerialName, {0}, '20000101'), LastResetDate = '2000-01-01' WHERE SerialName LIKE '__DAY__DETAIL__%'", DateTime.Now.ToString("yyyyMMdd")));
        await _factory.WithDbAsync(db => db.Database.ExecuteSqlRawAsync("UPDATE SysCodeRuleDetail SET LastResetDate = '2000-01-01' WHERE SerialResetType = 3"));
        Assert.Equal("001", await Generate(daily));

        // a serial name used on an earlier day keeps its all-time maximum, yet today's serials run 1, 2
        var named = await RuleAsync(true, (PartType.SerialNumber, "1", 3, SerialResetType.Day));
        await _factory.WithDbAsync(async db =>
        {
            var main = await db.Set<SysCodeRuleMain>().SingleAsync(m => m.Code == named);
            // Seeds serial S of this rule at 10 with a last reset of yesterday.
            db.Add(new SysCodeRuleSerial { SysCodeRuleMainId = main.Id, SerialName = "S", SerialNumber = 10, LastResetDate = DateTime.Now.AddDays(-1) });
            await db.SaveChangesAsync();
        });
        Assert.Equal("001", await Generate(named, "S"));
        Assert.Equal("002", await Generate(named, "S"));
        var other = await RuleAsync(true, (PartType.SerialNumber, "1", 3, SerialResetType.None));
        // With no reset, names S and T count separately within the rule: S gets 001 and then 002,
        // with T's own 001 between them.
        Assert.Equal("001", await Generate(other, "S"));
        Assert.Equal("001", await Generate(other, "T"));
        Assert.Equal("002", await Generate(other, "S"));
    }

    [Fact]
    public async Task Case_rules_convert_quantities_into_their_packing_details()
    {
        // The rule's Id is captured inside the database callback so that the service calls can use
        // it.
        long ruleId = 0;
        await _factory.WithDbAsync(async db =>
        {
            var rule = new SysCaseRule { Name = "箱规" };
            db.Add(rule);
            await db.SaveChangesAsync();
            ruleId = rule.Id;
            db.AddRange(new SysCaseRuleDetail { SysCaseRuleId = rule.Id, ConversionFactor = 12, CaseName = "箱" }, new SysCaseRuleDetail { SysCaseRuleId = rule.Id, ConversionFactor = 1, CaseName = "个" });
            await db.SaveChangesAsync();
        });
        using var scope = _factory.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<ISysCaseRuleService>();
        // A quantity of 3 yields one entry per detail, 3×12 = 36 and 3×1 = 3. The test sorts the
        // entries before comparing, so their order is not relied on.
        var single = await service.ConvertQuantityAsync(ruleId, 3);
        Assert.Equal(new[] { 36m, 3m }, single.OrderByDescending(d => d.Num).Select(d => d.Num));
        // No rule with id 1 exists here, so a single conversion returns null.
        Assert.Null(await service.ConvertQuantityAsync(1, 3));
        // In the batch, (ruleId, 2) gives 24 and 2, while the unknown rule 1 adds no entries and
        // does not fail the call.
        var many = await service.ConvertQuantitiesAsync(new List<(long, decimal)> { (ruleId, 2), (1, 5) });
        Assert.Equal(new[] { 24m, 2m }, many.OrderByDescending(d => d.Num).Select(d => d.Num));
    }
}
