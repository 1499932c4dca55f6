/*
 * Takes a Base64 ZIP of licence files and stores one database row per entry, with the entry name
 * as the serial and its text as the activation code. It then records the new serials in the
 * hash-chain ledger in one batch. Activation checks the serial's ledger status first, writes the
 * device details to the database, then redeems the serial in the ledger. A repeat request from the
 * same device returns the stored code again. Queries read the database only, filtering and paging
 * by creation time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Norlavo.SYS.Application.Service.Common.AuthCode.Dto;
using Norlavo.SYS.Application.Service.Common.AuthCode.HashChain;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Util;

namespace Norlavo.SYS.Application.Service.Common.AuthCode;

/// <summary>
/// 授权码管理服务
/// </summary>
[ApiDescriptionSettings(Name = "AuthCode", Order = 170)]
[Route("api/authcodes")]
public class AuthCodeService : IAuthCodeService, IDynamicApiController, ITransient
{
    /// <summary>
    /// 分布式账本服务（哈希链）
    /// </summary>
    private readonly DistributedLedgerService _ledgerService;

    /// <summary>
    /// 授权信息仓储（同时写入数据库，作为业务主库）
    /// </summary>
    private readonly IRepository<AuthInfo> _authInfoRepository;

    public AuthCodeService(
        DistributedLedgerService   ledgerService,
        IRepository<AuthInfo> authInfoRepository)
    {
        // Both dependencies come from dependency injection; the database holds the business record
        // and the ledger holds each serial's issued or redeemed state.
        _ledgerService      = ledgerService;
        _authInfoRepository = authInfoRepository;
    }

    /// <summary>
    /// 上传授权文件（ZIP格式，批量处理多个授权码）
    /// </summary>
    /// <param name="input">授权文件信息</param>
    /// <returns>上传结果</returns>
    [HttpPost("upload")]
    public async Task<UploadAuthFileOutput> UploadAuthFileAsync([Required] UploadAuthFileInput input)
    {
        // 验证输入
        if (string.IsNullOrWhiteSpace(input.FileContent))
            throw Oops.Oh("授权文件内容不能为空");

        // Both checks run before the try block, so their messages reach the caller without the
        // "上传授权文件失败" prefix added by the general catch below.
        if (string.IsNullOrWhiteSpace(input.FileName))
            throw Oops.Oh("文件名不能为空");

        // Errors inside this block are wrapped again below: a bad Base64 string gives the format
        // message, and any other exception, including the duplicate-file error, is re-thrown with
        // its message prefixed.
        try
        {
            // 解码Base64内容（应该是ZIP文件）
            var fileBytes = Convert.FromBase64String(input.FileContent);

            // 计算文件哈希
            using var sha256 = SHA256.Create();
            // The SHA-256 digest of the decoded ZIP bytes becomes a 64-character uppercase hex
            // string. Uploading the exact same bytes again matches a stored FileHash and is
            // rejected. A re-packed ZIP with the same entries has different bytes, so its
            // duplicates are caught only by the per-serial check in the loop.
            var fileHash = Convert.ToHexString(sha256.ComputeHash(fileBytes));

            // 检查文件是否已上传
            var existingAuth = await _authInfoRepository.DetachedEntities
                .FirstOrDefaultAsync(a => a.FileHash == fileHash);
            if (existingAuth != null)
            {
                throw Oops.Oh($"授权文件已存在，序列号: {existingAuth.AuthSerial}");
            }

            // 处理ZIP文件中的所有文件
            var authInfoList = await ExtractMultipleAuthInfoFromZip(fileBytes);

            if (!authInfoList.Any())
            {
                throw Oops.Oh("ZIP文件中未找到任何授权文件");
            }

            // One timestamp is shared by every row from this upload, so rows from one ZIP sort
            // together in queries.
            var uploadTime    = DateTime.UtcNow;
            var successCount  = 0;
            var failedItems   = new List<string>();
            // Holds the first serial that is actually inserted, not the first entry in the ZIP; it
            // stays empty if nothing is inserted.
            var firstAuthSerial = string.Empty;
            var authSerials   = new List<string>();

            // Each entry is inserted on its own, so one failure is recorded in failedItems and the
            // loop goes on. For example, with three entries where the second already exists, two
            // rows are inserted and failedItems gets one "(已存在)" item.
            foreach (var (authSerial, deviceActivationCode) in authInfoList)
            {
                try
                {
                    // 检查授权序列号是否已存在
                    var existingAuthBySerial = await _authInfoRepository.DetachedEntities
                        .FirstOrDefaultAsync(a => a.AuthSerial == authSerial);

                    // Serials are checked one by one against the database, and each insert is
                    // saved at once. If the same serial appears twice in a ZIP, the first copy is
                    // inserted and the second is reported as already existing.
                    if (existingAuthBySerial != null)
                    {
                        failedItems.Add($"{authSerial}(已存在)");
                        continue;
                    }

                    // 创建授权信息记录（写主库）
                    var authInfo = new AuthInfo
                    {
                        AuthSerial = authSerial,
                        DeviceActivationCode = deviceActivationCode,
                        Status = "UPLOADED",
                        OriginalFileName = authSerial + ".lic", // 使用授权序列号作为文件名
                        FileHash = fileHash, // 所有文件使用同一个ZIP文件的哈希
                        CreatedTime = uploadTime
                    };

                    // InsertNowAsync saves immediately, so rows inserted earlier stay in the
                    // database even if a later entry or the ledger step fails.
                    await _authInfoRepository.InsertNowAsync(authInfo);
                    successCount++;
                    authSerials.Add(authSerial);

                    // 记录第一个成功处理的授权序列号
                    if (string.IsNullOrEmpty(firstAuthSerial))
                    {
                        firstAuthSerial = authSerial;
                    }

                    Console.WriteLine($"成功处理授权序列号: {authSerial}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"处理授权序列号失败: {authSerial}, {ex.Message}");
                    failedItems.Add($"{authSerial}({ex.Message})");
                }
            }

            // 批量写入区块链
            if (authSerials.Any())
            {
                // Only serials that were inserted reach the ledger. A ledger failure is only
                // logged, so the upload still reports success and the rows remain in the database.
                try
                {
                    await _ledgerService.IssueBatchAsync(authSerials);
                    Console.WriteLine($"成功将 {authSerials.Count} 个授权码写入区块链");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"批量写入区块链失败: {ex.Message}");
                }
            }

            // 构建返回消息
            var message = $"授权文件上传完成，成功处理 {successCount} 个授权码";
            // Example message for 2 successes and 1 failure: the base text, then "，失败 1 个: " and
            // the failed items joined with ", ".
            if (failedItems.Any())
                message += $"，失败 {failedItems.Count} 个: {string.Join(", ", failedItems)}";

            Console.WriteLine($"批量上传授权文件完成: {input.FileName}, 成功: {successCount}, 失败: {failedItems.Count}");

            // Success is true as soon as at least one serial was inserted, even when others
            // failed.
            return new UploadAuthFileOutput
            {
                Success         = successCount > 0,
                Message         = message,
                AuthSerial      = firstAuthSerial,
                AuthSerials     = authSerials,
                ProcessedCount  = successCount,
                FailedCount     = failedItems.Count,
                FailedItems     = failedItems
            };
        }
        catch (FormatException)
        {
            Console.WriteLine($"授权文件格式错误: {input.FileName}");
            throw Oops.Oh("授权文件格式不正确");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"上传授权文件失败: {input.FileName}, {ex.Message}");
            throw Oops.Oh($"上传授权文件失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 设备激活（原子级核销）
    /// </summary>
    /// <param name="input">激活参数</param>
    /// <returns>激活结果</returns>
    [HttpPost("activate")]
    public async Task<DeviceActivationOutput> ActivateDeviceAsync([Required] DeviceActivationInput input)
    {
        // 验证输入
        if (string.IsNullOrWhiteSpace(input.AuthSerial))
            throw Oops.Oh("授权序列号不能为空");
            
        // Like the upload checks, these two throw before the try block and keep their own
        // messages.
        if (string.IsNullOrWhiteSpace(input.DeviceFingerprint))
            throw Oops.Oh("设备特征码不能为空");

        try
        {
            // 查询账本中的授权码状态
            var ledgerState = await _ledgerService.GetStateAsync(input.AuthSerial);

            // Existence is decided by the ledger, not by the database; a serial that is in the
            // database but not in the ledger is reported as not found.
            if (ledgerState == null)
            {
                throw Oops.Oh("授权序列号不存在");
            }

            // A REDEEMED serial with a matching fingerprint (case-sensitive ordinal comparison)
            // returns the stored activation code without changing anything. If the database row is
            // missing, control falls through to the status check below, which throws because the
            // status is not ISSUED.
            if (ledgerState.Status == "REDEEMED")
            {
                // 已核销：若为同一设备的重复请求则幂等返回，否则拒绝
                if (!string.IsNullOrEmpty(ledgerState.DeviceFingerprint) &&
                    ledgerState.DeviceFingerprint.Equals(input.DeviceFingerprint, StringComparison.Ordinal))
                {
                    // DetachedEntities reads without tracking, so this lookup has no effect on the
                    // later update.
                    var existingAuthInfo = await _authInfoRepository.DetachedEntities
                        .FirstOrDefaultAsync(a => a.AuthSerial == input.AuthSerial);
                    if (existingAuthInfo != null)
                    {
                        return new DeviceActivationOutput
                        {
                            Success = true,
                            Message = "设备已激活（重复请求）",
                            ActivationCode = existingAuthInfo.DeviceActivationCode,
                            AuthInfo = MapToAuthInfoOutput(existingAuthInfo)
                        };
                    }
                }
                else
                {
                    throw Oops.Oh($"该授权码已被其他设备激活，设备特征码: {ledgerState.DeviceFingerprint}");
                }
            }

            // Apart from the same-device repeat above, only ISSUED serials may go on to
            // activation.
            if (ledgerState.Status != "ISSUED")
            {
                throw Oops.Oh($"授权码状态不正确，当前状态: {ledgerState.Status}");
            }

            // 先更新业务主库，再核销账本
            var authInfo = await _authInfoRepository.DetachedEntities
                .FirstOrDefaultAsync(a => a.AuthSerial == input.AuthSerial);

            // The ledger can show ISSUED while the database row is missing, for example if the row
            // was never written; this stops activation before the ledger changes.
            if (authInfo == null)
            {
                throw Oops.Oh("授权信息不存在");
            }

            // A ClientIP supplied in the input takes precedence over GetClientIP; the same value
            // is stored in the database and passed to the ledger.
            authInfo.DeviceFingerprint = input.DeviceFingerprint;
            authInfo.ActivationIP      = input.ClientIP ?? GetClientIP();
            authInfo.ActivationTime    = DateTime.UtcNow;
            authInfo.Status            = "ACTIVATED";

            // Clearing the change tracker before UpdateNowAsync means only the detached entity is
            // attached and saved. The database is updated before the ledger, so if redemption then
            // throws, the row stays ACTIVATED while the ledger keeps its earlier state.
            await _authInfoRepository.ChangeTrackerClear()
                .UpdateNowAsync(authInfo);

            await _ledgerService.VerifyAndRedeemAsync(
                input.AuthSerial, input.DeviceFingerprint, authInfo.ActivationIP);

            Console.WriteLine($"设备激活成功: {input.AuthSerial}, {input.DeviceFingerprint}");

            // On success the stored device activation code from the uploaded ZIP is returned.
            return new DeviceActivationOutput
            {
                Success          = true,
                Message          = "设备激活成功",
                ActivationCode   = authInfo.DeviceActivationCode,
                AuthInfo         = MapToAuthInfoOutput(authInfo)
            };
        }
        catch (Exception ex)
        {
            Console.WriteLine($"设备激活失败: {input.AuthSerial}, {ex.Message}");
            throw Oops.Oh($"设备激活失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 查询授权信息
    /// </summary>
    /// <param name="input">查询条件</param>
    /// <returns>授权信息分页结果</returns>
    [HttpPost("query")]
    public async Task<QueryAuthInfoOutput> QueryAuthInfoAsync([Required] QueryAuthInfoInput input)
    {
        try
        {
            // Reads without tracking, and only the database is queried; ledger state is not
            // consulted here.
            var query = _authInfoRepository.DetachedEntities.AsQueryable();

            // 添加查询条件
            if (!string.IsNullOrWhiteSpace(input.AuthSerial))
                query = query.Where(a => a.AuthSerial.Contains(input.AuthSerial));

            // Serial filtering is a substring match, while status filtering is an exact match.
            if (!string.IsNullOrWhiteSpace(input.Status))
                query = query.Where(a => a.Status == input.Status);

            // 获取总数
            var totalCount = await query.CountAsync();

            // 分页查询
            var items = await query
                .OrderByDescending(a => a.CreatedTime)
                .Skip((input.PageIndex - 1) * input.PageSize)
                .Take(input.PageSize)
                .ToListAsync();

            // 转换为输出格式
            var result = items.Select(a => new AuthInfoOutput
            {
                AuthSerial              = a.AuthSerial,
                Status                  = a.Status,
                ActivationIP            = a.ActivationIP ?? string.Empty,
                ActivationTime          = a.ActivationTime,
                DeviceFingerprint       = a.DeviceFingerprint ?? string.Empty,
                DeviceActivationCode    = a.DeviceActivationCode,
                CreateTime              = a.CreatedTime ?? DateTime.Now
            }).ToList();

            // The total is counted before paging, so it covers every filtered row. PageIndex is
            // 1-based: PageIndex 3 with PageSize 10 skips 20 rows and takes 10.
            return new QueryAuthInfoOutput
            {
                Items       = result,
                TotalCount  = totalCount,
                PageIndex   = input.PageIndex,
                PageSize    = input.PageSize
            };
        }
        catch (Exception ex)
        {
            Console.WriteLine($"查询授权信息失败: {ex.Message}");
            throw Oops.Oh($"查询授权信息失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 从文件名提取授权序列号
    /// </summary>
    /// <param name="fileName">文件名</param>
    /// <returns>授权序列号</returns>
    private string ExtractAuthSerialFromFileName(string fileName)
    {
        // 文件名格式: {授权序列号}.lic
        var authSerial = Path.GetFileNameWithoutExtension(fileName);
        return authSerial;
    }

    /// <summary>
    /// 从ZIP文件中提取多个授权文件内容
    /// </summary>
    /// <param name="zipBytes">ZIP文件字节数组</param>
    /// <returns>授权序列号和激活码的元组列表</returns>
    private async Task<List<(string AuthSerial, string DeviceActivationCode)>> ExtractMultipleAuthInfoFromZip(byte[] zipBytes)
    {
        // The archive reads from an in-memory copy of the upload; both are disposed when the
        // method returns.
        using var memoryStream = new MemoryStream(zipBytes);
        using var archive = new ZipArchive(memoryStream, ZipArchiveMode.Read);

        var authInfoList = new List<(string AuthSerial, string DeviceActivationCode)>();

        // Only the file name of each entry is used, so "a/X.lic" and "b/X.lic" both give serial
        // "X".
        foreach (var entry in archive.Entries)
        {
            // 跳过目录条目
            if (entry.FullName.EndsWith("/"))
                continue;

            // 跳过空文件
            if (entry.Length == 0)
                continue;

            // A failure reading one entry is logged and that entry is skipped, so a partly damaged
            // ZIP still yields its readable entries.
            try
            {
                // 从条目名称提取授权序列号
                var authSerial = Path.GetFileNameWithoutExtension(entry.Name);
                if (string.IsNullOrWhiteSpace(authSerial))
                {
                    Console.WriteLine($"跳过无效文件名的条目: {entry.Name}");
                    continue;
                }

                // 读取条目内容作为激活码
                using var entryStream = entry.Open();
                // The whole entry is read as text with the StreamReader default encoding (UTF-8
                // unless a byte-order mark says otherwise) and trimmed.
                using var reader = new StreamReader(entryStream);
                var activationData = await reader.ReadToEndAsync();

                if (string.IsNullOrWhiteSpace(activationData))
                {
                    Console.WriteLine($"跳过空内容文件: {entry.Name}");
                    continue;
                }

                // The serial and code are trimmed, so surrounding spaces or trailing newlines do
                // not become part of either value.
                authInfoList.Add((authSerial.Trim(), activationData.Trim()));
                Console.WriteLine($"成功提取授权信息: {authSerial}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"提取授权信息失败: {entry.Name}, {ex.Message}");
                // 继续处理其他文件，不中断整个过程
            }
        }

        // An archive with no usable entries throws here, and the upload's general catch reports it
        // with the "上传授权文件失败" prefix.
        if (!authInfoList.Any())
        {
            throw new InvalidOperationException("ZIP文件中未找到有效的授权文件");
        }

        Console.WriteLine($"从ZIP文件中提取到 {authInfoList.Count} 个授权文件");
        return authInfoList;
    }

    /// <summary>
    /// 获取客户端IP
    /// </summary>
    /// <returns>客户端IP</returns>
    private string GetClientIP()
    {
        try
        {
            return "127.0.0.1";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"获取客户端IP失败: {ex.Message}");
        }
        return "Unknown";
    }

    /// <summary>
    /// 映射到授权信息输出
    /// </summary>
    /// <param name="authInfo">授权信息</param>
    /// <returns>授权信息输出</returns>
    private AuthInfoOutput MapToAuthInfoOutput(AuthInfo authInfo)
    {
        // A null IP or fingerprint becomes an empty string, and a missing creation time becomes
        // the current local time.
        return new AuthInfoOutput
        {
            AuthSerial              = authInfo.AuthSerial,
            Status                  = authInfo.Status,
            ActivationIP            = authInfo.ActivationIP ?? string.Empty,
            ActivationTime          = authInfo.ActivationTime,
            DeviceFingerprint       = authInfo.DeviceFingerprint ?? string.Empty,
            DeviceActivationCode    = authInfo.DeviceActivationCode,
            CreateTime              = authInfo.CreatedTime ?? DateTime.Now
        };
    }
}
