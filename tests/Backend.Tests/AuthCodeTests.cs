/*
 * Exercises the authorization-code flow through the API and through DistributedLedgerService. An
 * uploaded Base64 ZIP of .lic files is recorded in the ledger's newest block and marked ISSUED. A
 * serial is activated on one device, its records are queried, and the ledger is driven directly to
 * redeem and to detect a tampered block. The class shares one BackendFactory and its database with
 * the other classes of the "backend" collection, and each test draws fresh serials from Serial()
 * so rows never clash.
 */
using System.IO.Compression;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;
using Norlavo.SYS.Core;

namespace Backend.Tests;

/// <summary>
/// xUnit runs the tests of one collection one at a time, so no other test writes a block while
/// these read the newest block or tamper with it.
/// </summary>
[Collection("backend")]
public class AuthCodeTests
{
    private readonly BackendFactory _factory;

    public AuthCodeTests(BackendFactory factory) => _factory = factory;

    /// <summary>A Base64 ZIP of one {serial}.lic file a serial, holding "code-{serial}".</summary>
    private static string Pack(params string[] serials)
    {
        using var stream = new MemoryStream();
        // The third argument leaves the stream open, and the archive is disposed before ToArray,
        // so the ZIP's central directory is already written into the bytes.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            foreach (var serial in serials)
            {
                // Each writer is disposed before the next entry is created, because a ZipArchive
                // in Create mode allows only one open entry stream at a time.
                using var writer = new StreamWriter(zip.CreateEntry(serial + ".lic").Open());
                writer.Write("code-" + serial);
            }
        return Convert.ToBase64String(stream.ToArray());
    }

    /// <summary>
    /// "SN" plus the first 10 hex digits of a new Guid gives a 12-character serial, unique within
    /// the shared database.
    /// </summary>
    private static string Serial() => "SN" + Guid.NewGuid().ToString("N")[..10];

    [Fact]
    public async Task A_pack_is_uploaded_and_issued_in_one_block_and_refused_again_empty_or_not_a_zip()
    {
        var client = await _factory.LoginAsync();
        var (a, b) = (Serial(), Serial());
        var pack = Pack(a, b);
        var uploaded = await client.PostJsonAsync("api/authcodes/upload", new { fileContent = pack, fileName = "pack.zip" });
        // One .lic entry counts as one processed file, so two serials give 2.
        Assert.Equal(2, (int)uploaded["processedCount"]);
        using (var scope = _factory.Services.CreateScope())
        {
            // The block with the highest BlockIndex is taken to be the one this upload just wrote.
            var last = await scope.ServiceProvider.GetRequiredService<DefaultDbContext>().Set<AuthCodeBlock>().OrderByDescending(x => x.BlockIndex).FirstAsync();
            Assert.Contains(a, last.TransactionsJson);
            Assert.Contains(b, last.TransactionsJson);
            Assert.Equal("ISSUED", (await scope.ServiceProvider.GetRequiredService<DistributedLedgerService>().GetStateAsync(a))!.Status);
        }
        Assert.StartsWith("上传授权文件失败: 授权文件已存在", await client.PostErrorAsync("api/authcodes/upload", new { fileContent = pack, fileName = "pack.zip" }));
        // An empty file gives its message without the "上传授权文件失败:" prefix that the other two
        // failures carry.
        Assert.Equal("授权文件不能为空", await client.PostErrorAsync("api/authcodes/upload", new { fileContent = "", fileName = "pack.zip" }));
        // The bytes are valid Base64 but not a ZIP, so only the unpacking step can refuse them.
        Assert.StartsWith("上传授权文件失败:", await client.PostErrorAsync("api/authcodes/upload", new { fileContent = Convert.ToBase64String("not a zip"u8.ToArray()), fileName = "x.zip" }));
    }

    [Fact]
    public async Task A_device_activates_once_repeats_idempotently_and_others_are_refused_and_records_are_listed()
    {
        var client = await _factory.LoginAsync();
        var serial = Serial();
        await client.PostJsonAsync("api/authcodes/upload", new { fileContent = Pack(serial, Serial()), fileName = "p.zip" });

        var first = await client.PostJsonAsync("api/authcodes/activate", new { authSerial = serial, deviceFingerprint = "DEV-1", clientIP = "10.0.0.1" });
        // The activation code is the content of the serial's .lic file, which Pack wrote as
        // "code-" plus the serial.
        Assert.Equal("code-" + serial, (string)first["activationCode"]);
        Assert.Equal("code-" + serial, (string)(await client.PostJsonAsync("api/authcodes/activate", new { authSerial = serial, deviceFingerprint = "DEV-1" }))["activationCode"]);
        // The refusal names the fingerprint that holds the code (DEV-1), not the one asking
        // (DEV-2).
        Assert.Equal("设备激活失败: 该授权码已被其他设备激活，设备特征码: DEV-1", await client.PostErrorAsync("api/authcodes/activate", new { authSerial = serial, deviceFingerprint = "DEV-2" }));
        Assert.Equal("设备激活失败: 授权序列号不存在", await client.PostErrorAsync("api/authcodes/activate", new { authSerial = "nope", deviceFingerprint = "DEV-2" }));

        var page = await client.PostJsonAsync("api/authcodes/query", new { authSerial = serial, status = "ACTIVATED", pageIndex = 1, pageSize = 10 });
        Assert.Equal(("DEV-1", "10.0.0.1"), ((string)page["items"].Single()["deviceFingerprint"], (string)page["items"].Single()["activationIP"]));
        // After activation the serial has status ACTIVATED, so a filter on UPLOADED matches
        // nothing.
        Assert.Equal(0, (int)(await client.PostJsonAsync("api/authcodes/query", new { authSerial = serial, status = "UPLOADED" }))["totalCount"]);
    }

    [Fact]
    public async Task The_ledger_replays_its_blocks_refuses_a_device_bound_twice_and_a_tampered_chain()
    {
        var (a, b) = (Serial(), Serial());
        using var scope = _factory.Services.CreateScope();
        var ledger = scope.ServiceProvider.GetRequiredService<DistributedLedgerService>();
        await ledger.IssueBatchAsync(new[] { a, b });
        var redeemed = await ledger.VerifyAndRedeemAsync(a, "DEV-X", "127.0.0.1");
        Assert.Equal(("REDEEMED", "DEV-X"), (redeemed.Status, redeemed.DeviceFingerprint));
        Assert.Equal("ISSUED", (await ledger.GetStateAsync(b))!.Status);
        // Each device binds at most one code: DEV-X already redeemed a, so redeeming b on it
        // fails.
        var bound = await Assert.ThrowsAsync<InvalidOperationException>(() => ledger.VerifyAndRedeemAsync(b, "DEV-X", "127.0.0.1"));
        Assert.Equal($"设备特征码 DEV-X 已被授权码 {a} 使用", bound.Message);
        Assert.Equal($"授权码 {a} 已核销，无法重复发行。", (await Assert.ThrowsAsync<InvalidOperationException>(() => ledger.IssueBatchAsync(new[] { a }))).Message);

        var db = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
        var last = await db.Set<AuthCodeBlock>().OrderByDescending(x => x.BlockIndex).FirstAsync();
        var hash = last.Hash;
        // This overwrites the newest block's stored hash with 64 '0' characters.
        // ExecuteSqlRawAsync passes {0} and {1} as parameters.
        await db.Database.ExecuteSqlRawAsync("UPDATE AuthCodeBlock SET Hash = {0} WHERE Id = {1}", new string('0', 64), last.Id);
        try
        {
            // Reading the state of any serial, here b, fails once a block's stored hash disagrees
            // with its content.
            Assert.Contains("哈希不匹配", (await Assert.ThrowsAsync<InvalidOperationException>(() => ledger.GetStateAsync(b))).Message);
        }
        finally
        {
            // The original hash is restored even when the assertion fails, so later tests in the
            // shared database see an intact chain.
            await db.Database.ExecuteSqlRawAsync("UPDATE AuthCodeBlock SET Hash = {0} WHERE Id = {1}", hash, last.Id);
        }
    }
}
