/*
 * Covers the user endpoints over HTTP and the user service through DI. SeedAsync writes an org, a
 * position and a role straight into the database in the super admin's tenant. AddUserAsync then
 * creates a user in that org through the API and looks up the new id by account. Tests check
 * detail, roles, tenants and data scope, and the audit rows written for edits, deletes and
 * password resets. They also cover xlsx export, import driven by a rule stored in the database,
 * and refusals for duplicates, scope breaches and protected users.
 */
using System.Linq.Expressions;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Norlavo.SYS.Application;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;

namespace Backend.Tests;

[Collection("backend")]
public class UserTests
{
    private readonly BackendFactory _factory;

    public UserTests(BackendFactory factory) => _factory = factory;

    /// <summary>
    /// An org, a position and the role of the same code, in the super admin's tenant; the super
    /// admin's cached data scope is dropped, as adding an org does.
    /// </summary>
    private async Task<(long Org, long Pos, long Role, long Tenant)> SeedAsync(HttpClient admin)
    {
        var me = await admin.GetJsonAsync("api/Auth/GetLoginUser");
        var tenant = (long)me["tenantId"];
        // Deleting the cached scope makes the next request recompute it, so the org inserted below
        // falls inside the admin's data scope.
        RedisHelper.Del("datascope_" + (long)me["id"]);
        var code = Guid.NewGuid().ToString("N")[..12];
        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
        var org = new SysOrg { Name = "机构" + code, TenantId = tenant };
        // Position and role share a code, so a user placed in the position reads back that role as
        // its own, as the first test shows.
        var pos = new SysPos { Name = "职位" + code, Code = code, TenantId = tenant };
        var role = new SysRole { Name = "角色" + code, Code = code, TenantId = tenant };
        db.AddRange(org, pos, role);
        await db.SaveChangesAsync();
        return (org.Id, pos.Id, role.Id, tenant);
    }

    private static async Task<long> AddUserAsync(HttpClient admin, string account, long org, long pos = 0, string password = "abc12345")
    {
        await admin.PostJsonAsync("api/sysUser/add", new { account, password, sysEmpParam = new { orgId = org.ToString(), posIdList = new[] { pos } } });
        // GetUser is searched with the lowercased account. Single on an exact account match picks
        // the new user out of any other matches.
        var users = await admin.PostJsonAsync("api/sysUser/GetUser", new { name = account.ToLower() });
        return (long)users.Single(u => (string)u["account"] == account)["id"];
    }

    /// <summary>
    /// "u" plus ten lowercase hex digits of a new GUID, so an account equals its lowercased form as
    /// used by GetUser and the audit text.
    /// </summary>
    private static string Unique() => "u" + Guid.NewGuid().ToString("N")[..10];

    [Fact]
    public async Task Users_are_listed_created_edited_and_deleted_with_audit_rows()
    {
        var admin = await _factory.LoginAsync();
        var (org, pos, role, _) = await SeedAsync(admin);
        var account = Unique();
        var id = await AddUserAsync(admin, account, org, pos);

        var page = await admin.GetJsonAsync($"api/sysUser/page?Name={account}&PageNo=1&PageSize=10");
        Assert.Equal(account, (string)page["rows"].Single()["account"]);
        var detail = await admin.GetJsonAsync($"api/sysUser/detail?id={id}");
        Assert.Equal(org.ToString(), (string)detail["sysEmpInfo"]["orgId"]);
        Assert.Equal(new[] { pos }, detail["sysEmpInfo"]["posIdList"].Select(p => (long)p));
        // Only a position was given, yet the role with the same code is the user's single role.
        Assert.Equal(new[] { role }, (await admin.GetJsonAsync($"api/sysUser/ownRole?Id={id}")).Select(r => (long)r));
        Assert.Single(await admin.GetJsonAsync($"api/sysUser/selector?Name={account}"));
        // The selector needs a login.
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, (await _factory.CreateClient().GetAsync($"api/sysUser/selector?Name={account}")).StatusCode);
        Assert.Contains(await admin.GetJsonAsync("api/sysUser/userList"), u => (long)u["id"] == id);
        // For an ordinary user, detailbyadmintype answers with no body.
        Assert.Null(await admin.GetJsonAsync($"api/sysUser/detailbyadmintype?id={id}"));

        // The edit sends no password; the audit check below expects none in its description.
        await admin.PostJsonAsync("api/sysUser/edit", new { id, account, name = "新名字", sysEmpParam = new { orgId = org.ToString() } });
        await admin.PostJsonAsync("api/sysUser/changeStatus", new { id, status = 1 });
        await admin.PostJsonAsync("api/sysUser/updateInfo", new { id, nickName = "昵称", sex = 2, phone = "139" });
        detail = await admin.GetJsonAsync($"api/sysUser/detail?id={id}");
        Assert.Equal(("新名字", "昵称", "139", 1, account), ((string)detail["name"], (string)detail["nickName"], (string)detail["phone"], (int)detail["status"], (string)detail["account"]));
        // Status 9 is refused, whereas 1 was accepted above.
        Assert.Equal("状态值不正确", await admin.PostErrorAsync("api/sysUser/changeStatus", new { id, status = 9 }));

        await admin.PostJsonAsync("api/sysUser/delete", new { id });
        Assert.Null(await admin.GetJsonAsync($"api/sysUser/detail?id={id}"));
        // Audit rows of the user-management business are searched for the edit and delete entries.
        var audit = await admin.PostJsonAsync("api/AuditLog/Page", new { pageNo = 1, pageSize = 50, searchParameters = new[] { new { field = "business", op = "Equal", value = "用户管理" } } });
        var descriptions = audit["rows"].Select(r => (string)r["description"]).ToList();
        Assert.Contains(descriptions, d => d.StartsWith("编辑:") && d.Contains("->新名字") && !d.Contains("Password:"));
        Assert.Contains("删除:新名字", descriptions);
    }

    [Fact]
    public async Task Passwords_are_changed_checked_and_reset()
    {
        var admin = await _factory.LoginAsync();
        var (org, _, _, _) = await SeedAsync(admin);
        var account = Unique();
        var id = await AddUserAsync(admin, account, org);

        // A wrong old password is refused before the new one is checked.
        Assert.Equal("旧密码输入错误或记录不存在", await admin.PostErrorAsync("api/sysUser/updatePwd", new { id, password = "wrong", newPassword = "second1" }));
        // "abc" has only 3 characters, below the minimum length the message states.
        Assert.Contains("密码需要大于5个小于32个字符", await admin.PostErrorAsync("api/sysUser/updatePwd", new { id, password = "abc12345", newPassword = "abc" }));
        await admin.PostJsonAsync("api/sysUser/updatePwd", new { id, password = "abc12345", newPassword = "second1" });

        var user = await _factory.LoginAsync(account, "second1");
        // updateCurrentPwd acts on the logged-in user, so id 0 does not matter; logging in with
        // the new password proves the change.
        await user.PostJsonAsync("api/sysUser/updateCurrentPwd", new { id = 0, password = "second1", newPassword = "third12" });
        await _factory.LoginAsync(account, "third12");

        await admin.PostJsonAsync("api/sysUser/resetPwd", new { id });
        // resetPwd sets the password to 123456.
        await _factory.LoginAsync(account, "123456");
        var audit = await admin.PostJsonAsync("api/AuditLog/Page", new { pageNo = 1, pageSize = 10, searchParameters = new[] { new { field = "description", op = "Like", value = account.ToLower() } } });
        // The reset audit row names the account in lower case.
        Assert.Contains(audit["rows"], r => (string)r["description"] == $"自定义事件:重置用户[{account.ToLower()}]得密码");
    }

    [Fact]
    public async Task Avatar_roles_tenant_roles_and_scopes_are_granted_and_read_back()
    {
        var admin = await _factory.LoginAsync();
        var (org, _, role, tenant) = await SeedAsync(admin);
        var id = await AddUserAsync(admin, Unique(), org);

        // The numeric avatar reads back as the string "42".
        await admin.PostJsonAsync("api/sysUser/updateAvatar", new { id, avatar = 42 });
        Assert.Equal("42", (string)(await admin.GetJsonAsync($"api/sysUser/detail?id={id}"))["avatar"]);

        await admin.PostJsonAsync("api/sysUser/grantRole", new { id, grantRoleIdList = new[] { role } });
        Assert.Equal(new[] { role }, (await admin.GetJsonAsync($"api/sysUser/ownRole?Id={id}")).Select(r => (long)r));

        await admin.PostJsonAsync("api/sysUser/grantenant", new { ids = new[] { id }, grantTenantIdList = new[] { tenant } });
        Assert.Equal(new[] { tenant }, (await admin.GetJsonAsync($"api/sysUser/ownTenant?Id={id}")).Select(t => (long)t));
        // Entries take the form "tenant-role". The malformed entry is dropped, and only the valid
        // pair is stored.
        await admin.PostJsonAsync("api/sysUser/grantTenantRole", new { ids = new[] { id }, grantRoleIdtTentList = new[] { $"{tenant}-{role}", "malformed" } });
        Assert.Equal(new[] { $"{tenant}-{role}" }, (await admin.GetJsonAsync($"api/sysUser/ownTentantRole?Id={id}")).Select(t => (string)t));

        await admin.PostJsonAsync("api/sysUser/grantData", new { id, grantOrgIdList = new[] { org } });
        // grantData sets the user's data scope to the given org.
        Assert.Equal(new[] { org }, (await admin.GetJsonAsync($"api/sysUser/ownData?Id={id}")).Select(o => (long)o));
    }

    [Fact]
    public async Task Export_gives_an_xlsx_holding_the_users()
    {
        var admin = await _factory.LoginAsync();
        var response = await admin.GetAsync("api/sysUser/export");
        Assert.True(response.IsSuccessStatusCode);
        var sheet = new XSSFWorkbook(await response.Content.ReadAsStreamAsync()).GetSheetAt(0);
        // The header row is searched for the Account column.
        var accountColumn = sheet.GetRow(0).Cells.First(c => c.StringCellValue == "Account").ColumnIndex;
        // Rows 1 to LastRowNum are the data rows, since the header is row 0.
        var accounts = Enumerable.Range(1, sheet.LastRowNum).Select(r => sheet.GetRow(r).GetCell(accountColumn).StringCellValue);
        Assert.Contains("superadmin", accounts);
    }

    [Fact]
    public async Task Import_creates_users_with_their_employee_roles_and_scopes_and_refuses_a_present_account()
    {
        var admin = await _factory.LoginAsync();
        var (org, pos, role, tenant) = await SeedAsync(admin);
        var ruleId = Yitter.IdGenerator.YitIdHelper.NextId();
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
            // The rule maps each xlsx header title to a table and field, and the import picks
            // these mappings by the rule id it is sent.
            foreach (var (table, field, title) in new[] { ("SysUser", "Account", "账号"), ("SysUser", "Name", "姓名"), ("SysEmp", "OrgName", "机构"), ("SysEmp", "PosName", "职位"), ("SysUser", "GroupUser", "集团") })
                db.Add(new WYSImportRuleDefine { WysImportRuleId = ruleId, SysTableName = table, SysTableField = field, FieldDesc = title, TenantId = tenant });
            await db.SaveChangesAsync();
        }
        var (orgName, posName) = await OrgAndPosNamesAsync(org, pos);
        // A second org with the same name in another tenant, so the orgId check below shows that
        // the import picks the org in the admin's tenant.
        await _factory.WithDbAsync(db => { db.Add(new SysOrg { Id = org - 1, Name = orgName, TenantId = tenant + 1 }); return db.SaveChangesAsync(); });
        var account = Unique();
        // One header row and one data row, matching the five titles the rule defines.
        var file = BackendFactory.Xlsx(new[] { "账号", "姓名", "机构", "职位", "集团" }, new[] { account, "导入者", orgName, posName, "1" });

        await Import(admin, file, ruleId, expectSuccess: true);
        var users = await admin.PostJsonAsync("api/sysUser/GetUser", new { name = "导入者" });
        var id = (long)users.Single(u => (string)u["account"] == account)["id"];
        Assert.Equal(org.ToString(), (string)(await admin.GetJsonAsync($"api/sysUser/detail?id={id}"))["sysEmpInfo"]["orgId"]);
        // The imported user gets the role matching its position's code, the org as data scope, and
        // the admin's tenant.
        Assert.Equal(new[] { role }, (await admin.GetJsonAsync($"api/sysUser/ownRole?Id={id}")).Select(r => (long)r));
        Assert.Equal(new[] { org }, (await admin.GetJsonAsync($"api/sysUser/ownData?Id={id}")).Select(o => (long)o));
        Assert.Contains(tenant, (await admin.GetJsonAsync($"api/sysUser/ownTenant?Id={id}")).Select(t => (long)t));
        // Imported users log in with the default password 123456.
        await _factory.LoginAsync(account, "123456");

        var message = await Import(admin, file, ruleId, expectSuccess: false);
        // Importing the same file again is refused, with a message naming row 1 and the account.
        Assert.Equal($"第1个账号{account}已存在", message);
    }

    private async Task<(string, string)> OrgAndPosNamesAsync(long org, long pos)
    {
        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
        return (db.Find<SysOrg>(org).Name, db.Find<SysPos>(pos).Name);
    }

    private static async Task<string> Import(HttpClient client, byte[] file, long ruleId, bool expectSuccess)
    {
        // The file goes in the "file" part with the xlsx content type, and the rule id in the "Id"
        // form field.
        var form = new MultipartFormDataContent
        {
            { new ByteArrayContent(file) { Headers = { ContentType = new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet") } }, "file", "users.xlsx" },
            { new StringContent(ruleId.ToString()), "Id" },
        };
        var response = await client.PostAsync("api/sysUser/import", form);
        var body = await response.Content.ReadAsStringAsync();
        // The body serves as the assertion's failure message, so an unexpected outcome shows the
        // server's answer.
        Assert.True(response.IsSuccessStatusCode == expectSuccess, body);
        // On failure the error message from the JSON body is returned; on success, null.
        return expectSuccess ? null : (string)JToken.Parse(body)["message"];
    }

    [Fact]
    public async Task SIUserService_reads_adds_and_updates_users_through_DI()
    {
        var admin = await _factory.LoginAsync();
        var account = Unique();
        using (var scope = _factory.Services.CreateScope())
        {
            var service = scope.ServiceProvider.GetRequiredService<ISIUserService>();
            // Without an Id the add is refused with the service's message.
            var error = await Assert.ThrowsAnyAsync<Exception>(() => service.AddUserList(new List<SysUser> { new() { Account = account, Password = "x" } }));
            Assert.Equal("对象中Id或主键列缺失,无法更新!", error.Message);
            await service.AddUserList(new List<SysUser> { new() { Id = Yitter.IdGenerator.YitIdHelper.NextId(), Account = account, Password = "x", Name = "甲" } });
            // The DbContext of the same scope is saved explicitly after the add.
            await scope.ServiceProvider.GetRequiredService<DefaultDbContext>().SaveChangesAsync();
        }
        using (var scope = _factory.Services.CreateScope())
        {
            var service = scope.ServiceProvider.GetRequiredService<ISIUserService>();
            // A new scope reads the user back and updates its name.
            var user = (await service.GetUserOutputByExpToListAsync(u => u.Account == account)).Single();
            user.Name = "乙";
            await service.UpdateUserList(new List<SysUser> { user });
        }
        using (var scope = _factory.Services.CreateScope())
        {
            Expression<Func<SysUser, bool>> byAccount = u => u.Account == account;
            // A third scope reads the name back without the contexts used before.
            Assert.Equal("乙", (await scope.ServiceProvider.GetRequiredService<ISIUserService>().GetUserOutputByExpToListAsync(byAccount)).Single().Name);
        }
    }

    [Fact]
    public async Task The_rules_refuse_scope_breaches_duplicates_and_deleting_admins_or_oneself()
    {
        var admin = await _factory.LoginAsync();
        var (org, _, _, _) = await SeedAsync(admin);
        var account = Unique();
        var id = await AddUserAsync(admin, account, org);
        // A second add of the same account is refused.
        Assert.Equal("账号已存在", await admin.PostErrorAsync("api/sysUser/add", new { account, password = "other123", sysEmpParam = new { orgId = org.ToString() } }));
        var superId = (long)(await admin.GetJsonAsync("api/Auth/GetLoginUser"))["id"];
        // The super admin's own id cannot be deleted.
        Assert.Equal("禁止删除超级管理员", await admin.PostErrorAsync("api/sysUser/delete", new { id = superId }));

        var user = await _factory.LoginAsync(account, "abc12345");
        // The new user has no data scope over the org yet, so adding a user there is refused.
        Assert.Equal("没有权限操作该数据", await user.PostErrorAsync("api/sysUser/add", new { account = Unique(), password = "abc12345", sysEmpParam = new { orgId = org.ToString() } }));
        var other = await AddUserAsync(admin, Unique(), org);
        // Delete, password reset and profile edit of another user in that org are refused the same
        // way.
        foreach (var job in new[] { "delete", "resetPwd", "updateInfo" })
            Assert.Equal("没有权限操作该数据", await user.PostErrorAsync("api/sysUser/" + job, new { id = other, nickName = "x" }));
        await admin.PostJsonAsync("api/sysUser/grantData", new { id, grantOrgIdList = new[] { org } });
        // Even with scope granted, deleting oneself is still refused.
        Assert.Equal("记录不存在或不能删除自己", await user.PostErrorAsync("api/sysUser/delete", new { id }));
    }
}
