/*
 * Drives the role-to-storage link endpoints over HTTP as a logged-in client. One link is added,
 * found through the paged query, edited and read back. The role's links are then replaced in bulk,
 * listed, and one of them is deleted. An edit of an id with no row must come back with an error
 * message.
 */
namespace Backend.Tests;

[Collection("backend")]
public class RoleDataStorageTests
{
    private readonly BackendFactory _factory;

    public RoleDataStorageTests(BackendFactory factory) => _factory = factory;

    [Fact]
    public async Task Links_are_added_paged_edited_replaced_and_deleted()
    {
        var client = await _factory.LoginAsync();
        // A freshly generated role id keeps the role filter on paging and listing from seeing rows
        // written by other tests.
        var roleId = Yitter.IdGenerator.YitIdHelper.NextId();
        await client.PostJsonAsync("api/SysRoleDataStorage/add", new { sysRoleId = roleId, sysStorageId = 1 });
        var page = await client.PostJsonAsync($"api/SysRoleDataStorage/page?SysRoleId={roleId}&PageNo=1&PageSize=10", new { });
        var id = (long)page["rows"].Single()["id"];

        await client.PostJsonAsync("api/SysRoleDataStorage/edit", new { id, sysRoleId = roleId, sysStorageId = 2 });
        Assert.Equal(2, (long)(await client.PostJsonAsync("api/SysRoleDataStorage/detail", new { id }))["sysStorageId"]);

        await client.PostJsonAsync($"api/SysRoleDataStorage/addOpStore?roleId={roleId}", new[] { 7L, 8L });
        await client.PostJsonAsync("api/SysRoleDataStorage/add", new { sysRoleId = roleId + 1, sysStorageId = 9 });
        var list = (await client.PostJsonAsync("api/SysRoleDataStorage/list", new { sysRoleId = roleId })).ToList();
        // Only storages 7 and 8 remain, so addOpStore replaced the edited link rather than adding
        // to it. The link added for roleId + 1 is kept out by the role filter.
        Assert.Equal(new[] { 7L, 8L }, list.Select(r => (long)r["sysStorageId"]).OrderBy(x => x));

        await client.PostJsonAsync("api/SysRoleDataStorage/delete", new { id = (long)list[0]["id"] });
        page = await client.PostJsonAsync($"api/SysRoleDataStorage/page?SysRoleId={roleId}&PageNo=1&PageSize=10", new { });
        // Two links minus the one deleted leaves one.
        Assert.Equal(1, (int)page["totalRows"]);
    }

    [Fact]
    public async Task Edit_of_a_missing_id_is_refused()
    {
        var client = await _factory.LoginAsync();
        Assert.Equal("记录不存在", await client.PostErrorAsync("api/SysRoleDataStorage/edit", new { id = 1, sysRoleId = 1, sysStorageId = 1 }));
    }
}
