/*
 * Builds codes from an ordered list of rule parts (fixed text, formatted current time, and a
 * decimal or base-32 serial counter) and stores the counters so each call yields the next value.
 * GenerateCodeAsync and GenerateCodesAsync first take a Redis lock keyed by rule code and serial
 * name, keep it alive with a background renewal loop, run GenerateCodeCoreAsync once per code
 * inside a fresh DI scope, and release the lock by value in a finally block. GenerateCodeCoreAsync
 * reads the active rule and its details, and for each serial part calls GetSerialNumberAsync,
 * which picks the next number from the detail row, named serial rows and per-period rows, then
 * writes it back. Counters live either on the rule detail itself (no serial name) or in
 * SysCodeRuleSerial rows keyed by name. Periodic resets work by keeping a separate row per period
 * rather than zeroing a counter. The lock is what serializes concurrent increments of one counter,
 * so counter writes are meant to run only while it is held.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Norlavo.SYS.Core;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core.Redis;
using Norlavo.SYS.Core.Util;
namespace Norlavo.SYS.Application.Service.System.SysCodeRule;
/// <summary>
/// 编码规则服务
/// </summary>
public class SysCodeRuleMainService : ISysCodeRuleMainService, IDynamicApiController, ITransient
{
    #region 远程依赖注入
    private readonly IRepository<SysCodeRuleMain, MasterDbContextLocator> _sysCodeRuleMainRep;
    private readonly IRepository<SysCodeRuleDetail, MasterDbContextLocator> _sysCodeRuleDetailRep;
    private readonly IRepository<SysCodeRuleSerial, MasterDbContextLocator> _sysCodeRuleSerialRep;
    private readonly IMemoryCache _memoryCache;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Resolved through the service provider on every read, so each lock, renew and release call
    /// goes through whatever client GetRequiredClient returns at that moment.
    /// </summary>
    private RedisClient Redis => _serviceProvider.GetRequiredClient();
    public SysCodeRuleMainService(IRepository<SysCodeRuleMain, MasterDbContextLocator> sysCodeRuleMainRep, IRepository<SysCodeRuleDetail, MasterDbContextLocator> sysCodeRuleDetailRep,
        IRepository<SysCodeRuleSerial, MasterDbContextLocator> sysCodeRuleSerialRep, IMemoryCache memoryCache, IServiceScopeFactory serviceScopeFactory, IServiceProvider serviceProvider)
    {
        _sysCodeRuleMainRep = sysCodeRuleMainRep;
        _sysCodeRuleDetailRep = sysCodeRuleDetailRep;
        _sysCodeRuleSerialRep = sysCodeRuleSerialRep;
        _memoryCache = memoryCache;
        _serviceScopeFactory = serviceScopeFactory;
        _serviceProvider = serviceProvider;
    }
    /// <summary>
    /// Digit alphabet shared by ToBase32 and FromBase32, where a character's index is its digit
    /// value; the letters I, L, O and U are left out, leaving 32 symbols. Both methods must use
    /// this same array or encoded serials will not round-trip.
    /// </summary>
    private static readonly char[] Base32Chars = "0123456789ABCDEFGHJKMNPQRSTVWXYZ".ToCharArray();
    #endregion
    #region 批量生成编码
    /// <summary>
    /// 批量生成编码(含锁、事务)
    /// </summary>
    /// <param name="ruleCode">编码规则编码</param>
    /// <param name="count">数量(必须>0)</param>
    /// <param name="serialName">流水号名称,传入时按名称计数,并按日期重置规则自动隔离生成规则的流水号</param>
    /// <returns>编码列表</returns>
    public async Task<List<string>> GenerateCodesAsync(string ruleCode, int count, string serialName = null)
    {
        // Zero or negative counts return an empty list without touching the lock or any counter.
        if (count <= 0) return new List<string>();
        // A single code goes through GenerateCodeAsync, which acquires the same lock on its own,
        // so it must be called before this method takes the lock below.
        if (count == 1)
        {
            return new List<string> { await GenerateCodeAsync(ruleCode, serialName) };
        }
        #region 获取分布式锁并执行生成
        // Names are trimmed and blank names share the "__DEFAULT__" token, so " A " and "A"
        // contend for one lock; the key format matches GenerateCodeAsync, so single and batch
        // calls on the same rule and name serialize against each other.
        var lockKeyToken = string.IsNullOrWhiteSpace(serialName) ? "__DEFAULT__" : serialName.Trim();
        var lockKey = $"lock:{ruleCode}:{lockKeyToken}";
        // Random owner value passed to renewal, which stops once the stored value differs, and to
        // DelIfEqualAsync for release.
        var lockValue = Guid.NewGuid().ToString("N");
        var lockExpireSeconds = 30;
        var lockWaitMaxMs = 120000;
        var lockRetryCount = 0;
        var locked = false;
        var lockTimer = Stopwatch.StartNew();
        // Polls with exponential backoff for up to 120 s. After retries 1, 2, 3 and 4 the base
        // wait is 40, 80, 160 and 320 ms, and it stays at 320 ms from then on because the exponent
        // is capped at 4. Random jitter of 0 to 39 ms is added so waiting callers don't retry in
        // step.
        while (!locked && lockTimer.ElapsedMilliseconds < lockWaitMaxMs)
        {
            // Nx makes the set succeed only when the key is absent; the 30 s expiry frees the lock
            // if this process stops without releasing it.
            locked = await Redis.SetAsync(lockKey, lockValue, lockExpireSeconds, RedisExistence.Nx);
            if (locked) break;
            lockRetryCount++;
            var attempt = 20 * (1 << Math.Min(lockRetryCount, 4));
            var delay = Math.Min(500, attempt) + Random.Shared.Next(0, 40);
            await Task.Delay(delay);
        }
        // Timing out surfaces as a plain Exception; no codes are produced and no counters change.
        if (!locked) throw new Exception($"获取编码规则[{ruleCode}]的锁失败,等待{lockWaitMaxMs}ms后仍未获取");

        // Renewal starts before the try so that the finally block can always cancel and await it,
        // whatever happens during generation.
        using var renewCts = new CancellationTokenSource();
        var renewTask = RenewLockAsync(lockKey, lockValue, lockExpireSeconds, renewCts.Token);

        // Any exception from generation propagates to the caller after the finally block has
        // stopped renewal and released the lock.
        try
        {
            // Suppress runs this block outside any ambient transaction of the caller, so the
            // counter writes don't enlist in it and aren't rolled back with it; the async-flow
            // option lets the scope follow the awaits.
            using var txScope = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled);
            // A fresh DI scope gives the whole batch its own repository instances, separate from
            // those injected into this service.
            using var scope = _serviceScopeFactory.CreateScope();
            var sysCodeRuleMainRep = scope.ServiceProvider.GetRequiredService<IRepository<SysCodeRuleMain, MasterDbContextLocator>>();
            var sysCodeRuleDetailRep = scope.ServiceProvider.GetRequiredService<IRepository<SysCodeRuleDetail, MasterDbContextLocator>>();
            var sysCodeRuleSerialRep = scope.ServiceProvider.GetRequiredService<IRepository<SysCodeRuleSerial, MasterDbContextLocator>>();
            var db = Furion.DatabaseAccessor.Db.GetDbContext<MasterDbContextLocator>();
            var codes = new List<string>(count);
            // Each iteration re-reads the rule and its counters and writes the new value before
            // returning, so the next iteration continues from it. For example, a counter at 41
            // with count 3 yields 42, 43 and 44.
            for (int i = 0; i < count; i++)
            {
                var code = await GenerateCodeCoreAsync(ruleCode, serialName, sysCodeRuleMainRep, sysCodeRuleDetailRep, sysCodeRuleSerialRep);
                codes.Add(code);
            }
            // 先 SaveChanges 确保流水的 SerialNumber 和 LastResetDate 落库,再 Complete
            await db.SaveChangesAsync();
            txScope.Complete();
            return codes;
        }
        finally
        {
            // Renewal is stopped and awaited before release so it cannot re-extend the key after
            // it is deleted.
            renewCts.Cancel();
            // 续期任务可能正在进行 Redis/Db 调用,异常(及连接读取错误)必须捕获并吞掉,
            // 不能让它冒泡到业务调用方导致丢失已生成的编码
            try { await renewTask; }
            catch (OperationCanceledException) { /* 取消导致的预期异常,正常 */ }
            catch (Exception ex)
            {
                // 续期是锁的生命维持，不影响业务结果，吞掉异常但必须可观测
                Console.WriteLine($"Redis锁续期任务异常(不影响业务): {ex.Message}");
            }
            try { await Redis.DelIfEqualAsync(lockKey, lockValue); }
            catch (Exception ex)
            {
                // 原子释放锁，失败也无妨(锁会自动过期)
                Console.WriteLine($"Redis锁释放异常(不影响业务): {ex.Message}");
            }
        }
        #endregion
    }
    #endregion
    #region 生成单次编码
    /// <summary>
    /// 生成单次编码(含锁、事务)
    /// </summary>
    /// <param name="ruleCode">编码规则编码</param>
    /// <param name="serialName">流水号名称,传入时按名称计数,并按日期重置规则自动隔离生成规则的流水号</param>
    /// <returns>单个生成的编码</returns>
    public async Task<string> GenerateCodeAsync(string ruleCode, string serialName = null)
    {
        // Same lock protocol as GenerateCodesAsync, with the identical key format, 30 s expiry,
        // 120 s wait and backoff, so the two paths exclude each other for one rule and serial
        // name.
        var lockKeyToken = string.IsNullOrWhiteSpace(serialName) ? "__DEFAULT__" : serialName.Trim();
        var lockKey = $"lock:{ruleCode}:{lockKeyToken}";
        var lockValue = Guid.NewGuid().ToString("N");
        var lockExpireSeconds = 30;
        var lockWaitMaxMs = 120000;
        var lockRetryCount = 0;
        var locked = false;
        var lockTimer = Stopwatch.StartNew();
        while (!locked && lockTimer.ElapsedMilliseconds < lockWaitMaxMs)
        {
            locked = await Redis.SetAsync(lockKey, lockValue, lockExpireSeconds, RedisExistence.Nx);
            if (locked) break;
            lockRetryCount++;
            var attempt = 20 * (1 << Math.Min(lockRetryCount, 4));
            var delay = Math.Min(500, attempt) + Random.Shared.Next(0, 40);
            await Task.Delay(delay);
        }
        if (!locked) throw new Exception($"获取编码规则[{ruleCode}]的锁失败,等待{lockWaitMaxMs}ms后仍未获取");

        using var renewCts = new CancellationTokenSource();
        var renewTask = RenewLockAsync(lockKey, lockValue, lockExpireSeconds, renewCts.Token);

        try
        {
            // As in the batch path, the generation writes run outside any ambient transaction of
            // the caller.
            using var txScope = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled);
            using var scope = _serviceScopeFactory.CreateScope();
            var sysCodeRuleMainRep = scope.ServiceProvider.GetRequiredService<IRepository<SysCodeRuleMain, MasterDbContextLocator>>();
            var sysCodeRuleDetailRep = scope.ServiceProvider.GetRequiredService<IRepository<SysCodeRuleDetail, MasterDbContextLocator>>();
            var sysCodeRuleSerialRep = scope.ServiceProvider.GetRequiredService<IRepository<SysCodeRuleSerial, MasterDbContextLocator>>();
            var db = Furion.DatabaseAccessor.Db.GetDbContext<MasterDbContextLocator>();
            // One core call advances each serial part's counter once for this code.
            var code = await GenerateCodeCoreAsync(ruleCode, serialName, sysCodeRuleMainRep, sysCodeRuleDetailRep, sysCodeRuleSerialRep);
            await db.SaveChangesAsync();
            txScope.Complete();
            return code;
        }
        finally
        {
            renewCts.Cancel();
            try { await renewTask; }
            catch (OperationCanceledException) { /* 取消导致的预期异常,正常 */ }
            catch (Exception ex)
            {
                Console.WriteLine($"Redis锁续期任务异常(不影响业务): {ex.Message}");
            }
            try { await Redis.DelIfEqualAsync(lockKey, lockValue); }
            catch (Exception ex)
            {
                Console.WriteLine($"Redis锁释放异常(不影响业务): {ex.Message}");
            }
        }
    }
    #endregion
    #region 续期/释放
    /// <summary>
    /// Keeps the lock alive while generation runs. Every third of the expiry (30 s gives 10 000 ms,
    /// never below 1 000 ms), it reads the key and, if it still holds this caller's value, resets
    /// the expiry to the full lockExpireSeconds.
    /// </summary>
    private async Task RenewLockAsync(string lockKey, string lockValue, int lockExpireSeconds, CancellationToken cancellationToken)
    {
        var renewDelayMs = Math.Max(1000, lockExpireSeconds * 1000 / 3);
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Cancellation during the delay throws OperationCanceledException, which ends the
                // loop through the catch below.
                await Task.Delay(renewDelayMs, cancellationToken);
                if (cancellationToken.IsCancellationRequested) break;
                var currentValue = await Redis.GetAsync(lockKey);
                // Stops for good once the stored value no longer matches, since the lock has then
                // expired or been taken by another caller.
                if (!string.Equals(currentValue, lockValue, StringComparison.Ordinal)) break;
                await Redis.ExpireAsync(lockKey, lockExpireSeconds);
            }
            // 任务取消是预期行为;其余异常(如 Redis 故障)记录后继续续期
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                // 续期异常不影响主业务（锁仍在生命周期内），吞掉写日志
                Console.WriteLine($"Redis锁续期异常(不影响业务): {ex.Message}");
            }
        }
    }
    #endregion
    #region 生成核心逻辑
    /// <summary>
    /// 生成编码的核心逻辑(支持传入Repository以便批量复用)
    /// </summary>
    private static async Task<string> GenerateCodeCoreAsync(
        string ruleCode,
        string serialName,
        IRepository<SysCodeRuleMain, MasterDbContextLocator> sysCodeRuleMainRep,
        IRepository<SysCodeRuleDetail, MasterDbContextLocator> sysCodeRuleDetailRep,
        IRepository<SysCodeRuleSerial, MasterDbContextLocator> sysCodeRuleSerialRep)
    {
        // Detached queries return untracked rows, so each call reads current database values
        // rather than entities cached in the context.
        var codeRuleMain = await sysCodeRuleMainRep.DetachedEntities.FirstOrDefaultAsync(u =>
            u.Code == ruleCode
            && u.Active);
        if (codeRuleMain == null)
        {
            // Fallback that bypasses global query filters but still requires an active,
            // non-deleted rule; if both lookups fail, the "missing or disabled" exception is
            // thrown.
            codeRuleMain = await sysCodeRuleMainRep.DetachedEntities.IgnoreQueryFilters().FirstOrDefaultAsync(u =>
            u.Code == ruleCode
            && u.Active
            && u.IsDeleted == false);
            if (codeRuleMain == null)
            {
                throw new Exception($"编码规则[{ruleCode}]不存在或已禁用");
            }
        }
        // Details are read ignoring query filters, excluding deleted rows, in PartOrder, which is
        // the order their pieces are concatenated.
        var codeRuleDetails = await sysCodeRuleDetailRep.DetachedEntities.IgnoreQueryFilters().Where(u => u.SysCodeRuleMainId == codeRuleMain.Id
            && u.IsDeleted == false).OrderBy(u => u.PartOrder).ToListAsync();
        // A rule without details is rejected rather than producing an empty code.
        if (!codeRuleDetails.Any())
        {
            throw new Exception($"编码规则[{ruleCode}]未配置规则明细");
        }
        var sb = new StringBuilder();
        // Example: parts FixedValue "PO", DateTime "yyMM", and SerialNumber with length 4 and next
        // value 42 build "PO", then the formatted current year and month, then "0042".
        foreach (var detail in codeRuleDetails)
        {
            switch (detail.PartType)
            {
                // 固定值
                case PartType.FixedValue:
                    sb.Append(detail.PartValue);
                    break;
                // 日期时间
                case PartType.DateTime:
                    // PartValue is a .NET date format string applied to local DateTime.Now, so the
                    // text follows server time and current culture.
                    sb.Append(DateTime.Now.ToString(detail.PartValue));
                    break;
                // 流水号
                case PartType.SerialNumber:
                    // Each serial part advances a counter separately, so a rule with two serial
                    // parts increments twice per code.
                    var serialNumber = await GetSerialNumberAsync(detail, serialName, sysCodeRuleDetailRep, sysCodeRuleSerialRep);
                    // PadLeft only widens: a value longer than SerialNumberLength, such as 12345
                    // with length 4, is appended in full.
                    sb.Append(serialNumber.ToString().PadLeft(detail.SerialNumberLength, '0'));
                    break;
                // 流水号转32进制
                case PartType.SerialNumberToBinary:
                    var serialNumber2 = await GetSerialNumberAsync(detail, serialName, sysCodeRuleDetailRep, sysCodeRuleSerialRep);
                    // The counter is encoded with Base32Chars and then zero-padded; for example,
                    // 1000 becomes "Z8", then "00Z8" for length 4.
                    sb.Append(ToBase32(serialNumber2).PadLeft(detail.SerialNumberLength, '0'));
                    break;
                default:
                    // An unknown part type aborts the whole code; counters already advanced by
                    // earlier parts in this call have been written.
                    throw new Exception($"编码规则[{ruleCode}]的部分类型[{detail.PartType}]无效");
            }
        }
        return sb.ToString();
    }
    /// <summary>10进制转32进制</summary>
    private static string ToBase32(int number)
    {
        // Zero is special-cased because the loop below would produce an empty string for it.
        if (number == 0) return "0";
        var sb = new StringBuilder();
        // Digits come out least significant first and are inserted at the front; 1000 gives
        // remainder 8 and quotient 31, then remainder 31, so the result is "Z8".
        while (number > 0)
        {
            var i = number % 32;
            sb.Insert(0, Base32Chars[i]);
            number /= 32;
        }
        return sb.ToString();
    }
    #endregion
    #region 周计算助手
    /// <summary>获取日期所在周的周一</summary>
    private static DateTime GetMondayOfWeek(DateTime date)
    {
        // DayOfWeek.Sunday=0, Monday=1, ..., Saturday=6
        int dow = (int)date.DayOfWeek;
        // Sunday is moved to 7 so weeks run Monday to Sunday; a Sunday gives AddDays(-6), back to
        // its Monday, and the time of day is dropped.
        if (dow == 0) dow = 7; // 周日视为第7天
        return date.Date.AddDays(1 - dow); // 回退到周一 (1 - 1 = 0, 1 - 2 = -1, ...)
    }
    #endregion
    #region 32进制转10进制
    /// <summary>32进制转10进制</summary>
    public static int FromBase32(string base32String)
    {
        // Null or empty input decodes to 0. Otherwise this reverses ToBase32; for example, "Z8"
        // gives 31·32 + 8 = 1000.
        if (string.IsNullOrEmpty(base32String)) return 0;
        var result = 0;
        foreach (var c in base32String)
        {
            var index = Array.IndexOf(Base32Chars, c);
            // Lookup is exact and case-sensitive, so lower-case letters or the omitted letters
            // throw ArgumentException.
            if (index == -1)
            {
                throw new ArgumentException($"无效字符'{c}' 不属于 base32 string.");
            }
            result = result * 32 + index;
        }
        return result;
    }
    #endregion
    #region 获取流水号值
    /// <summary>
    /// 获取流水号
    ///
    /// 核心原则：
    /// 1. serialName=null：
    ///    使用 detail.SerialNumber 作为当前周期基准，
    ///    只服务当前编码规则明细。
    ///
    /// 2. serialName 不为空：
    ///    使用 SysCodeRuleSerial.SerialName 作为流水名，
    ///    多个编码规则明细可以添加相同 SerialName，
    ///    共用同一个逻辑流水。
    ///
    /// 3. 按周期重置时，年/月/日/时/周进入 periodKey 作为周期隔离。
    /// 步骤：
    /// 1. 先取 MAX(nextCandidates)
    /// 2. 如果 MAX>0，使用 MAX
    /// 3. 如果没有有效候选值，才回退 baseSerialNumber
    /// 4. 基础起始值(baseSerial=1)
    /// </summary>
    private static async Task<int> GetSerialNumberAsync(
        SysCodeRuleDetail detail,
        string serialName,
        IRepository<SysCodeRuleDetail, MasterDbContextLocator> sysCodeRuleDetailRep,
        IRepository<SysCodeRuleSerial, MasterDbContextLocator> sysCodeRuleSerialRep)
    {
        // One timestamp is used for the period key, the period checks and every LastResetDate
        // written below, so they agree even if the call crosses a period boundary.
        var now = DateTime.Now;

        // 规则明细上配置的基础起始值，主要用于第一次建流水时的初始基准。
        var baseSerialNumber = GetBaseSerialNumber(detail);

        // Unset and None both mean a counter that never resets, which is handled in the second
        // half of the method.
        var resetType = NormalizeSerialResetType(detail.SerialResetType);

        // 按周期重置：
        // - serialName=xxx 使用 {周期前缀}{SerialName}__{周期键} 作为周期流水，并同步 SerialName 主流水。
        // - serialName=null 使用 {周期前缀}DETAIL__{detail.Id}__{周期键}，只服务当前规则明细。
        if (resetType != SerialResetType.None)
        {
            // Rows named exactly serialName are the cross-period main counter; without a name
            // there is none, so an empty list is used.
            List<SysCodeRuleSerial> mainSerialRows;
            if (string.IsNullOrEmpty(serialName))
            {
                mainSerialRows = new List<SysCodeRuleSerial>();
            }
            else
            {
                mainSerialRows = await LoadSerialRowsAsync(detail.SysCodeRuleMainId, serialName, sysCodeRuleSerialRep);
            }

            // Each period gets its own row. For example, serialName "PO" with Day reset uses
            // "__DAY__PO__" plus yyyyMMdd, so a new day starts from a row that doesn't exist yet.
            var periodSerialName = BuildPeriodSerialName(serialName, detail.Id, resetType, now);
            var periodSerialRows = await LoadSerialRowsAsync(detail.SysCodeRuleMainId, periodSerialName, sysCodeRuleSerialRep);
            // The first row holds the highest counter (see LoadSerialRowsAsync). The next value is
            // the largest of the period maximum + 1 and the legacy values still in this period,
            // and main rows feed the legacy check only while no period row exists. For example, a
            // main row at 7 reset today under Day reset makes a new period row start at 8; with
            // nothing usable, the detail's seed is used.
            var periodSerial = periodSerialRows.FirstOrDefault();

            // 兼容旧数据：
            // - 旧版锁定规则流水会直接写入 Serial.SerialName=serialName
            // - 旧版未锁定规则没有“详情级不重置”真实流水，只能退回旧的 Detail.SerialNumber 语义
            var periodSerialNumber = ResolveNextSerialNumber(
                baseSerialNumber,
                GetExistingNextSerialNumber(periodSerialRows),
                GetLegacyNextSerialNumber(detail, periodSerialRows.Count == 0 ? mainSerialRows : null, resetType, now));

            // The first code of a period inserts the row; otherwise the kept row is updated and
            // any duplicates with the same name are set to the same value.
            if (periodSerial == null)
            {
                periodSerial = new SysCodeRuleSerial
                {
                    SysCodeRuleMainId = detail.SysCodeRuleMainId,
                    SerialName = periodSerialName,
                    SerialNumber = periodSerialNumber,
                    LastResetDate = now
                };
                await AddSysCodeRuleSerialAsync(periodSerial, sysCodeRuleSerialRep);
            }
            else
            {
                periodSerial.SerialNumber = periodSerialNumber;
                periodSerial.LastResetDate = now;
                // ChangeTrackerClear empties the tracker so this detached instance can be attached
                // for update without clashing with another tracked copy of the same key.
                await sysCodeRuleSerialRep.ChangeTrackerClear().UpdateNowAsync(periodSerial);
                await SyncDuplicateSerialRowsAsync(periodSerialRows, periodSerial.Id, periodSerialNumber, now, sysCodeRuleSerialRep);
            }

            // With a name, the main row is kept at least as high as the period row, so it records
            // the highest value handed out across periods; its LastResetDate only moves forward.
            if (!string.IsNullOrEmpty(serialName))
            {
                var mainSerial = mainSerialRows.FirstOrDefault();
                if (mainSerial == null)
                {
                    mainSerial = new SysCodeRuleSerial
                    {
                        SysCodeRuleMainId = detail.SysCodeRuleMainId,
                        SerialName = serialName,
                        SerialNumber = periodSerialNumber,
                        LastResetDate = now
                    };
                    await AddSysCodeRuleSerialAsync(mainSerial, sysCodeRuleSerialRep);
                }
                else
                {
                    mainSerial.SerialNumber = Math.Max(mainSerial.SerialNumber, periodSerialNumber);
                    if (!mainSerial.LastResetDate.HasValue || mainSerial.LastResetDate.Value < now)
                    {
                        mainSerial.LastResetDate = now;
                    }
                    await sysCodeRuleSerialRep.ChangeTrackerClear().UpdateNowAsync(mainSerial);
                    await SyncDuplicateSerialRowsAsync(mainSerialRows, mainSerial.Id, mainSerial.SerialNumber, now, sysCodeRuleSerialRep);
                }
            }
            else
            {
                // serialName=null 时继续兼容旧逻辑，把结果落到规则明细满足当前规则的流水
                detail.SerialNumber = periodSerialNumber;
                detail.LastResetDate = now;
                // The detail row is the counter store for unnamed serials; after the update it is
                // detached so the next attach of the same detail starts clean.
                await sysCodeRuleDetailRep.ChangeTrackerClear().UpdateNowAsync(detail);
                sysCodeRuleDetailRep.Entry(detail).State = EntityState.Detached;
            }

            // The value returned is the period counter, not the main row's possibly higher value.
            return periodSerialNumber;
        }

        // Non-resetting path: unnamed serials count on the detail row, and named ones on
        // SysCodeRuleSerial rows called exactly serialName.
        SysCodeRuleSerial sysCodeRuleSerial = null;
        List<SysCodeRuleSerial> sysCodeRuleSerialRows = new List<SysCodeRuleSerial>();

        if (!string.IsNullOrEmpty(serialName))
        {
            sysCodeRuleSerialRows = await LoadSerialRowsAsync(detail.SysCodeRuleMainId, serialName, sysCodeRuleSerialRep);
            sysCodeRuleSerial = sysCodeRuleSerialRows.FirstOrDefault();
        }

        // Without a serial name, the detail's own SerialNumber+1 is the counter. Legacy serial
        // rows are empty on this path.
        // 无锁定规则优先使用规则明细自己的流水，但需要兼容旧数据里残留的共享流水语义
        int serialNumber;
        // Example: detail.SerialNumber 41 gives candidate 42, while a zero counter gives no
        // candidate, so the seed from PartValue (default 1) is used.
        if (string.IsNullOrEmpty(serialName))
            serialNumber = ResolveNextSerialNumber(
                baseSerialNumber,
                detail.SerialNumber > 0
                    ? detail.SerialNumber + 1
                    : (int?)null,
                GetLegacyNextSerialNumber(detail, sysCodeRuleSerialRows, resetType, now));
        else
            serialNumber = ResolveNextSerialNumber(
                baseSerialNumber,
                GetExistingNextSerialNumber(sysCodeRuleSerialRows),
                GetLegacyNextSerialNumber(detail, sysCodeRuleSerialRows, resetType, now));

        // The chosen value is written back before returning, which is what lets the next call
        // continue from it.
        if (!string.IsNullOrEmpty(serialName))
        {
            if (sysCodeRuleSerial == null)
            {
                sysCodeRuleSerial = new SysCodeRuleSerial
                {
                    SysCodeRuleMainId = detail.SysCodeRuleMainId,
                    SerialName = serialName,
                    SerialNumber = serialNumber,
                    LastResetDate = now
                };
                await AddSysCodeRuleSerialAsync(sysCodeRuleSerial, sysCodeRuleSerialRep);
            }
            else
            {
                sysCodeRuleSerial.SerialNumber = serialNumber;
                sysCodeRuleSerial.LastResetDate = now;
                await sysCodeRuleSerialRep.ChangeTrackerClear().UpdateNowAsync(sysCodeRuleSerial);
                await SyncDuplicateSerialRowsAsync(sysCodeRuleSerialRows, sysCodeRuleSerial.Id, serialNumber, now, sysCodeRuleSerialRep);
            }
        }
        else
        {
            detail.SerialNumber = serialNumber;
            detail.LastResetDate = now;

            await sysCodeRuleDetailRep.ChangeTrackerClear().UpdateNowAsync(detail);
            sysCodeRuleDetailRep.Entry(detail).State = EntityState.Detached;
        }

        return serialNumber;
    }

    /// <summary>
    /// 未设置的重置类型按不重置处理。
    /// </summary>
    private static SerialResetType NormalizeSerialResetType(SerialResetType resetType)
    {
        return resetType == default(SerialResetType) ? SerialResetType.None : resetType;
    }

    private static int GetBaseSerialNumber(SysCodeRuleDetail detail)
    {
        // The seed comes from the serial part's PartValue: "100" starts at 100, while text that
        // doesn't parse (TryParse then sets 0) or a value below 1 falls back to 1.
        var seed = 1;
        if (!string.IsNullOrWhiteSpace(detail.PartValue))
        {
            int.TryParse(detail.PartValue, out seed);
        }
        return Math.Max(seed, 1);
    }

    private static async Task<int> AddSysCodeRuleSerialAsync(SysCodeRuleSerial serial, IRepository<SysCodeRuleSerial, MasterDbContextLocator> sysCodeRuleSerialRep)
    {
        if (serial == null) return 0;
        // A null serial is skipped and reports 0; otherwise the row is inserted after clearing
        // tracked entities, and 1 is returned.
        await sysCodeRuleSerialRep.ChangeTrackerClear().InsertNowAsync(serial);
        return 1;
    }

    private static async Task<List<SysCodeRuleSerial>> LoadSerialRowsAsync(long sysCodeRuleMainId, string serialName, IRepository<SysCodeRuleSerial, MasterDbContextLocator> sysCodeRuleSerialRep)
    {
        // Several rows may share one name. Ordering puts the highest counter first, then the most
        // recently updated, then the highest Id, so FirstOrDefault picks a repeatable row to keep.
        return await sysCodeRuleSerialRep.DetachedEntities.IgnoreQueryFilters()
            .Where(u => u.SysCodeRuleMainId == sysCodeRuleMainId && u.SerialName == serialName && u.IsDeleted == false)
            .OrderByDescending(u => u.SerialNumber)
            .ThenByDescending(u => u.UpdatedTime)
            .ThenByDescending(u => u.Id)
            .ToListAsync();
    }

    private static int? GetExistingNextSerialNumber(List<SysCodeRuleSerial> serialRows)
    {
        // Returns null when there are no rows or none above 0, so the caller falls through to
        // legacy or seed values; rows at 5 and 9 give 10.
        if (serialRows == null || serialRows.Count == 0) return null;

        var maxSerialNumber = serialRows.Max(u => u.SerialNumber);
        if (maxSerialNumber <= 0) return null;

        return maxSerialNumber + 1;
    }

    private static int? GetLegacyNextSerialNumber(
        SysCodeRuleDetail detail,
        List<SysCodeRuleSerial> serialRows,
        SerialResetType resetType,
        DateTime now)
    {
        resetType = NormalizeSerialResetType(resetType);
        var maxSerialNumber = 0;

        // 兼容旧逻辑：旧版本锁定模式会忽略 serialName，直接读写 detail.SerialNumber / detail.LastResetDate。
        // 这类数据如果不带进来，就会表现为锁定规则连续生成后又被历史值找回去。
        if (detail.SerialNumber > 0 && IsSerialStateInCurrentPeriod(detail.LastResetDate, resetType, now))
        {
            maxSerialNumber = Math.Max(maxSerialNumber, detail.SerialNumber);
        }

        // Only rows with a positive counter and a LastResetDate in the current period count; under
        // Month reset, for example, a row last reset in an earlier month is ignored.
        if (serialRows != null && serialRows.Count > 0)
        {
            foreach (var serial in serialRows)
            {
                if (serial.SerialNumber <= 0) continue;

                if (!IsSerialStateInCurrentPeriod(serial.LastResetDate, resetType, now))
                {
                    continue;
                }

                maxSerialNumber = Math.Max(maxSerialNumber, serial.SerialNumber);
            }
        }

        // The largest qualifying value + 1, or null when nothing qualifies.
        return maxSerialNumber > 0 ? maxSerialNumber + 1 : null;
    }

    private static int ResolveNextSerialNumber(int baseSerialNumber, params int?[] nextCandidates)
    {
        // Candidates are next values, not current ones. Nulls and non-positive entries drop out,
        // so (null, 8, 5) gives 8, and (null, null) gives the base.
        if (baseSerialNumber < 1)
        {
            baseSerialNumber = 1;
        }

        if (nextCandidates == null || nextCandidates.Length == 0)
        {
            return baseSerialNumber;
        }

        var maxNextValue = nextCandidates
            .Where(u => u.HasValue && u.Value > 0)
            .Select(u => u.Value)
            .DefaultIfEmpty(0)
            .Max();

        return maxNextValue > 0 ? maxNextValue : baseSerialNumber;
    }

    private static async Task SyncDuplicateSerialRowsAsync(List<SysCodeRuleSerial> serialRows, long keepSerialId, int serialNumber, DateTime now, IRepository<SysCodeRuleSerial, MasterDbContextLocator> sysCodeRuleSerialRep)
    {
        // Nothing to do for zero or one row. Otherwise every row except the kept Id gets the same
        // counter and timestamp, so whichever row a later query picks reads the same value.
        if (serialRows == null || serialRows.Count <= 1)
        {
            return;
        }

        foreach (var serial in serialRows)
        {
            if (serial.Id == keepSerialId)
            {
                continue;
            }

            serial.SerialNumber = serialNumber;
            serial.LastResetDate = now;
            await sysCodeRuleSerialRep.ChangeTrackerClear().UpdateNowAsync(serial);
        }
    }

    private static bool IsSerialStateInCurrentPeriod(DateTime? lastResetDate, SerialResetType resetType, DateTime now)
    {
        resetType = NormalizeSerialResetType(resetType);

        // None treats every stored value as current; any other type needs a LastResetDate, and a
        // row without one counts as belonging to an old period.
        if (resetType == SerialResetType.None)
        {
            return true;
        }

        if (!lastResetDate.HasValue)
        {
            return false;
        }

        var last = lastResetDate.Value;
        // Each type compares fields down to its own granularity; Week compares Mondays, so a
        // Sunday and the Monday before it fall in one period.
        return resetType switch
        {
            SerialResetType.Year => last.Year == now.Year,
            SerialResetType.Month => last.Year == now.Year && last.Month == now.Month,
            SerialResetType.Day => last.Date == now.Date,
            SerialResetType.Hour => last.Date == now.Date && last.Hour == now.Hour,
            SerialResetType.Week => GetMondayOfWeek(last) == GetMondayOfWeek(now),
            _ => false
        };
    }

    private static string BuildPeriodSerialName(string serialName, long detailId, SerialResetType resetType, DateTime now)
    {
        resetType = NormalizeSerialResetType(resetType);
        var periodKey = GetSerialPeriodKey(resetType, now);

        // With Year, Month, Day, Hour or Week, the name becomes prefix + serialName + "__" +
        // period key; a non-resetting type returns serialName unchanged, the same name the main
        // rows use.
        if (!string.IsNullOrEmpty(serialName))
        {
            // 自定义流水名 + 重置周期 → 不同周期不同内部逻辑流水名
            return resetType switch
            {
                SerialResetType.Year => "__YEAR__" + serialName + "__" + periodKey,
                SerialResetType.Month => "__MONTH__" + serialName + "__" + periodKey,
                SerialResetType.Day => "__DAY__" + serialName + "__" + periodKey,
                SerialResetType.Hour => "__HOUR__" + serialName + "__" + periodKey,
                SerialResetType.Week => "__WEEK__" + serialName + "__" + periodKey,
                _ => serialName
            };
        }

        // serialName=null → 不重置用 DETAIL__{detailId}，重置周期用 {PREFIX}__DETAIL__{detailId}__{periodKey}
        return resetType switch
        {
            SerialResetType.Year => $"__YEAR__DETAIL__{detailId}__{periodKey}",
            SerialResetType.Month => $"__MONTH__DETAIL__{detailId}__{periodKey}",
            SerialResetType.Day => $"__DAY__DETAIL__{detailId}__{periodKey}",
            SerialResetType.Hour => $"__HOUR__DETAIL__{detailId}__{periodKey}",
            SerialResetType.Week => $"__WEEK__DETAIL__{detailId}__{periodKey}",
            _ => $"DETAIL__{detailId}"
        };
    }

    private static string GetSerialPeriodKey(SerialResetType resetType, DateTime now)
    {
        resetType = NormalizeSerialResetType(resetType);

        // The key changes exactly when IsSerialStateInCurrentPeriod would report a new period.
        // Week uses its Monday's date, so all days of one week share a key, and None maps to
        // "ALL".
        return resetType switch
        {
            SerialResetType.Year => now.ToString("yyyy"),
            SerialResetType.Month => now.ToString("yyyyMM"),
            SerialResetType.Day => now.ToString("yyyyMMdd"),
            SerialResetType.Hour => now.ToString("yyyyMMddHH"),
            SerialResetType.Week => GetMondayOfWeek(now).ToString("yyyyMMdd"),
            _ => "ALL"
        };
    }
    #endregion
}
