/*
 * Exposes HTTP test endpoints that exercise the code-rule numbering service, Redis, Consul,
 * case-rule quantity conversion, email and an outbound HTTP post, and returns timings, counts or
 * raw results for manual inspection. Most endpoints call GenerateCodeAsync on the code-rule
 * service. Depending on the endpoint, it runs once, in a sequential loop, from parallel tasks, or
 * inside a System.Transactions scope held open by a delay, so that duplicate or delayed codes can
 * be observed. The Redis endpoints get a client from the service provider on every access and run
 * set/get/delete, locking and ping. The class keeps no state of its own beyond the injected
 * services.
 */
using Norlavo.SYS.Application.Service.Common;
using Norlavo.SYS.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using System.Transactions;
using Norlavo.SYS.Core.Service;
using Norlavo.SYS.Core.Util;
using Norlavo.SYS.Core.Redis;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.DatabaseAccessor;
using Norlavo.SYS.Application.Service.System.SysCodeRule;
using Norlavo.SYS.Application.Service.Basic;

namespace Norlavo.SYS.Application.Service.Test
{
    /// <summary>
    /// Furion's dynamic API layer exposes the class under the api/SystemTest route, and ITransient
    /// registers it so each resolution gets a new instance.
    /// </summary>
    [ApiDescriptionSettings("Test", Name = "核心库测试服务", Order = 100), Route("api/SystemTest")]
    public class SystemTestService : IDynamicApiController, ITransient
    {
        private readonly ISysAssNumService _sysAssNumService;
        private readonly ISysCodeRuleMainService _sysCodeRuleMainService;
        private readonly ISysCaseRuleService _sysCaseRuleService;
        private readonly IEmailService _emailService;
        private readonly IPostHttpService _postHttpService;
        /// <summary>
        /// Repository over code-rule main entities on the master database locator. It is used only
        /// for the direct read queries here, while code generation goes through
        /// _sysCodeRuleMainService.
        /// </summary>
        private readonly Furion.DatabaseAccessor.IRepository<SysCodeRuleMain, MasterDbContextLocator> _sysCodeRuleMainRep;
        /// <summary>
        /// Kept so the Redis client can be resolved lazily through RedisClientHelper instead of
        /// being injected.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Evaluated on every use, so each Redis call in a method performs its own
        /// GetRequiredClient lookup against the provider.
        /// </summary>
        private RedisClient Redis => RedisClientHelper.GetRequiredClient(_serviceProvider);

        public SystemTestService(ISysAssNumService sysAssNumService, ISysCodeRuleMainService sysCodeRuleMainService, ISysCaseRuleService sysCaseRuleService, IEmailService emailService, IPostHttpService postHttpService, Furion.DatabaseAccessor.IRepository<SysCodeRuleMain, MasterDbContextLocator> sysCodeRuleMainRep, IServiceProvider serviceProvider)
        {
            _sysAssNumService = sysAssNumService;
            _sysCodeRuleMainService = sysCodeRuleMainService;
            _sysCaseRuleService = sysCaseRuleService;
            _emailService = emailService;
            _postHttpService = postHttpService;
            _sysCodeRuleMainRep = sysCodeRuleMainRep;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// 列出有效规则（可用于确认数据库里到底有哪些 Code）
        /// </summary>
        [HttpGet("ListActiveCodeRules")]
        [AllowAnonymous]
        public async Task<object> ListActiveCodeRules(int take = 20)
        {
            // Clamps the page size: a zero or negative value falls back to 20, and anything larger
            // is capped at 200. For example, 0 gives 20, 50 stays 50 and 500 becomes 200.
            take = take <= 0 ? 20 : Math.Min(take, 200);

            // IgnoreQueryFilters disables any global EF Core filters on the entity, so the
            // soft-delete check is re-applied explicitly in the Where clause. Results are
            // newest-updated first and projected to four fields.
            var query = _sysCodeRuleMainRep.DetachedEntities
                .IgnoreQueryFilters()
                .Where(u => u.IsDeleted == false && u.Active)
                .OrderByDescending(u => u.UpdatedTime)
                .Select(u => new { id = u.Id, code = u.Code, name = u.Name, active = u.Active })
                .Take(take);

            var list = await query.ToListAsync();

            return new
            {
                total = list.Count,
                list = list
            };
        }

        /// <summary>
        /// 环境事务传播测试：在“外层底层事务”里生成编码 -> 显式挂起事务 -> 再生成编码
        /// 用于验证：Redis锁内的 SerialNumber 更新是否真的被并回外层 Transaction（通过是否重复来判断）
        /// </summary>
        [HttpPost("TestCodeAmbientTxScenario")]
        public async Task<object> TestCodeAmbientTxScenario([FromBody] TestAmbientTxCodeInput input)
        {
            // Every input field has a fallback, so a null body still runs with rule "Test22", a
            // null serial name, a 3000 ms hold and a completing outer scope.
            var ruleCode = input?.ruleCode ?? "Test22";
            var serialName = input?.serialName;
            var holdTxMs = input?.holdTxMs ?? 3000;
            var completeOuterTx = input?.completeOuterTx ?? true;

            string codeInAmbientTx;
            string codeNoTx;

            // ReadCommitted is set explicitly because a TransactionScope otherwise defaults to
            // Serializable.
            var txOptions = new TransactionOptions() { IsolationLevel = global::System.Transactions.IsolationLevel.ReadCommitted };
            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // awaits below; without it, the transaction would not carry across await
            // continuations.
            using (var outer = new TransactionScope(TransactionScopeOption.Required, txOptions, TransactionScopeAsyncFlowOption.Enabled))
            {
                // This first code is generated while the outer ambient transaction is active, so
                // any database work it enlists stays uncommitted until the outer scope is
                // disposed.
                codeInAmbientTx = await _sysCodeRuleMainService.GenerateCodeAsync(ruleCode, serialName);

                // A zero or negative holdTxMs skips the delay. A positive value keeps the outer
                // transaction open that many milliseconds before the suppressed call runs.
                if (holdTxMs > 0)
                {
                    await Task.Delay(holdTxMs);
                }

                // 挂起环境事务后再生成编码
                using (var supress = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled))
                {
                    // Runs inside a Suppress scope, so this call sees no ambient transaction, and
                    // its own database work is not part of the outer one.
                    codeNoTx = await _sysCodeRuleMainService.GenerateCodeAsync(ruleCode, serialName);
                    supress.Complete();
                }

                // When completeOuterTx is false, disposing the outer scope without Complete aborts
                // it, and the work enlisted by the first call is rolled back.
                if (completeOuterTx)
                {
                    outer.Complete();
                }
            }

            // codeEqual is true when both calls produced the same string. The caller reads that as
            // the second call not having seen the first call's serial update.
            return new
            {
                ruleCode,
                serialName,
                holdTxMs,
                completeOuterTx,
                codeInAmbientTx,
                codeNoTx,
                codeEqual = codeInAmbientTx == codeNoTx
            };
        }

        /// <summary>
        /// 专门复现锁粒度问题：在“事务内”完成 GenerateCodeAsync（含 Redis 锁与 DB 更新），
        /// 然后可 Delay(X) 再结束事务。用于把模拟客户端的 GenerateCodeAsync 耗时尽量拉长，
        /// 方便配合主项目 CreateOutOrderService 的手动并发测试。
        /// </summary>
        [HttpPost("GenerateCodeInAmbientTxHold")]
        public async Task<object> GenerateCodeInAmbientTxHold([FromBody] TestAmbientTxCodeInput input)
        {
            var ruleCode = input?.ruleCode ?? "Test22";
            var serialName = input?.serialName;
            var holdTxMs = input?.holdTxMs ?? 3000;
            var completeOuterTx = input?.completeOuterTx ?? true;

            var start = DateTime.Now;

            string code;
            var txOptions = new TransactionOptions() { IsolationLevel = global::System.Transactions.IsolationLevel.ReadCommitted };
            using (var outer = new TransactionScope(TransactionScopeOption.Required
               , txOptions, TransactionScopeAsyncFlowOption.Enabled))
            {
                // Reads the rule's Id inside the scope and discards the result. This makes the
                // database connection run under the ambient transaction before code generation
                // starts.
                await _sysCodeRuleMainRep.DetachedEntities.IgnoreQueryFilters().Where(u => u.Code == ruleCode).Select(u => u.Id).FirstOrDefaultAsync();

                code = await _sysCodeRuleMainService.GenerateCodeAsync(ruleCode, serialName);

                // The delay holds the transaction, and whatever the generate call enlisted in it,
                // open after the code is produced. This lengthens the window in which parallel
                // callers overlap.
                if (holdTxMs > 0)
                {
                    await Task.Delay(holdTxMs);
                }

                if (completeOuterTx)
                {
                    outer.Complete();
                }
            }

            // end is taken after the using block, so elapsedMs covers the rule lookup, generation,
            // the hold delay and the commit or rollback done on dispose. For example, a 3000 ms
            // hold gives an elapsedMs of at least 3000.
            var end = DateTime.Now;

            return new
            {
                mode = "GenerateCodeInAmbientTxHold",
                ruleCode,
                serialName,
                completeOuterTx,
                holdTxMs,
                code,
                start,
                end,
                elapsedMs = (end - start).TotalMilliseconds
            };
        }

        /// <summary>
        /// 单次生成编码：用于模拟客户端调用（在多个客户端同时调用时可复现并发重复）
        /// </summary>
        [HttpPost("GenerateCodeNoTx")]
        public async Task<object> GenerateCodeNoTx([FromBody] TestGenerateCodeInput input)
        {
            // No transaction scope is created here, so the measured time covers only the generate
            // call. Any transaction behaviour comes from GenerateCodeAsync itself.
            var ruleCode = input?.ruleCode ?? "Test22";
            var serialName = input?.serialName;

            var start = DateTime.Now;
            var code = await _sysCodeRuleMainService.GenerateCodeAsync(ruleCode, serialName);
            var end = DateTime.Now;

            return new
            {
                mode = "GenerateCodeNoTx",
                ruleCode,
                serialName,
                code,
                start,
                end,
                elapsedMs = (end - start).TotalMilliseconds
            };
        }

        /// <summary>
        /// 测试无返回参数的api
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("NoReturn")]
        public async Task NoReturn(PageResult input)
        {
        }

        /// <summary>
        /// 关联测试
        /// </summary>
        /// <returns></returns>
        [HttpPost("SuperNum")]
        public async Task<XnRestfulResult<object>> SuperNum()
        {
            // Success is set before the call. If GenerateCodeAsync throws, the exception
            // propagates and no failure result is built here.
            var result = new XnRestfulResult<object>();
            result.Success = true;

            // 调用编码生成服务生成编码
            result.Data = await _sysCodeRuleMainService.GenerateCodeAsync("Test22");

            return result;
        }


        [HttpPost("TestAssNum")]
        public async Task<object> TestAssNum(string code, string key)
        {
            // Passes the caller's code as the rule code and key as the serial name, unchanged, so
            // an empty or unknown rule is handled entirely by the service.
            var a = await _sysCodeRuleMainService.GenerateCodeAsync(code, key);
            return a;
        }

        /// <summary>
        /// 生成采退出库单编号
        /// </summary>
        /// <returns></returns>
        [HttpGet("TestAssNumX")]
        public async Task<object> TestAssNumX()
        {
            // Uses a fixed rule code and no serial name, so the service's default serial applies.
            var a = await _sysCodeRuleMainService.GenerateCodeAsync("PurchaseReturnOutOrderNum");
            return a;
        }

        /// <summary>
        /// ConsulHelper 测试方法（含基础页面显示）
        /// </summary>
        /// <param name="fileName">要读取的Consul配置项名称</param>
        /// <param name="deleteName">要删除的Consul配置项名称</param>
        /// <returns></returns>
        [HttpPost("TestConsul")]
        [AllowAnonymous]
        public async Task<object> TestConsul(string fileName, string deleteName)
        {
            // 1. 定义测试用的Consul key和value
            string key = "meldetor/erp/login.json";
            // 2. 调用SetValueAsync方法，设置Consul配置值
            await  ConsulHelper.SetValueAsync(key, "{\"username\":\"admin\",\"password\":\"<password>\"}");
            // 3. 调用GetValueAsync方法，读取Consul配置值
            var value = await ConsulHelper.GetValueAsync(key);
            // 4. 调用GetValuesAsync方法，读取多个Consul配置项
            var kv = await ConsulHelper.GetValuesAsync(fileName);
            // 5. 调用DeleteValuesAsync方法，删除Consul配置项
            var deleteFlag = await ConsulHelper.DeleteValuesAsync(deleteName);
            // 构造结果字符串，便于查看
            var result = $"consul地址：{ConsulHelper.ConsulAddress};key：{key};value:{value}";
            // Steps run strictly in order: set, read back, read by fileName, then delete by
            // deleteName. The returned string holds only the Consul address, the fixed key and the
            // value read back.
            return result;
        }

        [HttpPost("TestCaseRule")]
        public async Task<object> TestCaseRule(List<(long spu,decimal quantity)> data)
        {
            List<SysCaseRuleDetailDto> result = new List<SysCaseRuleDetailDto>();
            // A list with exactly one item goes to the single-SPU conversion. Zero or several
            // items go to the batch conversion, and a null list makes Count() throw
            // ArgumentNullException.
            if (data.Count()==1)
            {
                // data holds value tuples, so FirstOrDefault here always returns the one element
                // present.
                var first = data.FirstOrDefault();
                result = await _sysCaseRuleService.ConvertQuantityAsync(first.spu, first.quantity);
            }
            else
            {

                result = await _sysCaseRuleService.ConvertQuantitiesAsync(data);
            }
            return result;
        }

        [HttpPost("TestEmail")]
        public async Task TestEmail(SendEmailDto sendEmailDto)
        {
            // Forwards the DTO unchanged. Validation and send failures are whatever SendEmail
            // raises.
            await _emailService.SendEmail(sendEmailDto);

        }

        [HttpPost("TestOpenApi")]
        [AllowAnonymous]
        public async Task<string> TestOpenApi()
        {
            // A fixed JSON payload is posted as-is with a fixed identifier as the second argument.
            // The endpoint returns the service's response string unchanged.
            var json = "{\"OrderFormNo\":\"DY24060700019\",\"OrderNo\":\"O2024060700008\",\"StarTime\":\"2024-06-07 10:47:29\",\"EndTime\":\"\",\"ProductCode\":\"P0000034\",\"Num\":2,\"Items\":[{\"ItemNo\":0,\"PalletNo\":\"\",\"ProductCode\":\"1201000008\",\"Num\":10.0000,\"CaseCode\":\"\",\"Node\":\"\",\"Direction\":\"1\",\"Stacking\":\"1\",\"ReceiveLayer\":\"2\"},{\"ItemNo\":10,\"PalletNo\":\"\",\"ProductCode\":\"P0000033\",\"Num\":1.0000,\"CaseCode\":\"\",\"Node\":\"\",\"Direction\":\"1\",\"Stacking\":\"1\",\"ReceiveLayer\":\"2\"}]}";

            var result = await _postHttpService.PostingData(json, "REDSHAP008");

            return result;
        }


        [HttpPost("TestOpenApi2")]
        [AllowAnonymous]
        public async Task<object> TestOpenApi2()
        {
            var json = "{\"success\":true,\"code\":200,\"message\":\"null\",\"data\":\"{\\\"Success\\\":false,\\\"Code\\\":400,\\\"Message\\\":\\\"设备不存在\\\",\\\"Data\\\":{\\\"zcode\\\":\\\"NG\\\"},\\\"Extras\\\":null,\\\"Timestamp\\\":0}\",\"extras\":null,\"timestamp\":1718277266075}";
            json = "{\"success\":\"false\",\"message\":\"WCS主数据同步失败！插入主数据表sku_no【P0000040】失败\"}";
            json = "{\"success\":false,\"code\":500,\"message\":\"\\\"当前出库单还有未下架的箱号,,,,,,,,\\\"\",\"data\":null,\"extras\":null,\"version\":\"\",\"timestamp\":1742541785409}";
            var oldTenantId = CurrentUserInfo.TenantId;
            // 设置上下文内容
            CurrentUserInfo.SetAppHttpContext(1111);

            var newTenantId = CurrentUserInfo.TenantId;
            // The response is a fixed failure result with Success false and code 500, whatever the
            // request or context holds.
            return new XnRestfulResult<string>()
            {
                Success = false,
                Code = 500,
                Message = "当前出库单还有未下架的箱号,,,,,,,,"
            };
        }

        /// <summary>
        /// 测试Redis编码生成压力测试 - 单线程连续调用
        /// </summary>
        /// <returns></returns>
        [HttpPost("TestRedisStress")]
        public async Task<object> TestRedisStress([FromBody] TestRedisStressInput input)
        {
            var stopwatch = global::System.Diagnostics.Stopwatch.StartNew();
            var results = new List<string>();
            var errors = new List<string>();
            int successCount = 0;
            int failCount = 0;

            // 测试参数
            var ruleCode = input?.ruleCode ?? "test2";
            // Calls run one after another, so this measures per-call latency without contention
            // from this request. A loopCount of 0 runs no iterations, and the average becomes NaN
            // because the division is done in double.
            var loopCount = input?.loopCount ?? 100;

            for (int i = 0; i < loopCount; i++)
            {
                // Each iteration catches its own exception, so one failed generation is counted
                // and recorded with its 1-based index, and the loop continues.
                try
                {
                    var code = await _sysCodeRuleMainService.GenerateCodeAsync(ruleCode);
                    results.Add(code);
                    successCount++;
                }
                catch (Exception ex)
                {
                    errors.Add($"第{i + 1}次调用失败: {ex.Message}");
                    failCount++;
                }
            }

            stopwatch.Stop();

            // Only the first 10 generated codes are returned as samples. The full error list is
            // returned.
            return new
            {
                ruleCode = ruleCode,
                totalCount = loopCount,
                successCount = successCount,
                failCount = failCount,
                elapsedMs = stopwatch.ElapsedMilliseconds,
                avgTimePerCall = (double)stopwatch.ElapsedMilliseconds / loopCount,
                sampleResults = results.Take(10).ToList(),
                errors = errors
            };
        }

        /// <summary>
        /// 测试Redis编码生成并发压力测试
        /// </summary>
        /// <param name="ruleCode">编码规则()</param>
        /// <param name="concurrentCount">并发数量</param>
        /// <param name="loopCount">每个并发的循环次数</param>
        /// <returns></returns>
        [HttpPost("TestRedisConcurrentStress")]
        public async Task<object> TestRedisConcurrentStress(string ruleCode = "Test22", int concurrentCount = 10, int loopCount = 10)
        {
            var stopwatch = global::System.Diagnostics.Stopwatch.StartNew();
            var results = new global::System.Collections.Concurrent.ConcurrentBag<string>();
            var errors = new global::System.Collections.Concurrent.ConcurrentBag<string>();
            int successCount = 0;
            int failCount = 0;

            // 创建并发任务
            var tasks = new List<Task>();
            // Each task copies i into taskIndex so its error messages carry its own number rather
            // than the loop variable's final value.
            for (int i = 0; i < concurrentCount; i++)
            {
                int taskIndex = i;
                // Each of the concurrentCount tasks makes loopCount sequential calls, so the
                // service sees up to concurrentCount calls at once. For example, the defaults of
                // 10 and 10 give 100 calls.
                tasks.Add(Task.Run(async () =>
                {
                    for (int j = 0; j < loopCount; j++)
                    {
                        try
                        {
                            var code = await _sysCodeRuleMainService.GenerateCodeAsync(ruleCode);
                            results.Add(code);
                            // The counters are shared by all tasks, so Interlocked is used. The
                            // ConcurrentBag collections allow parallel Add without a lock.
                            global::System.Threading.Interlocked.Increment(ref successCount);
                        }
                        catch (Exception ex)
                        {
                            errors.Add($"并发{taskIndex + 1}-第{j + 1}次调用失败: {ex.Message}");
                            global::System.Threading.Interlocked.Increment(ref failCount);
                        }
                    }
                }));
            }

            // The counters and bags are read only after every task finishes, so the totals are
            // final.
            await Task.WhenAll(tasks);

            stopwatch.Stop();

            // uniqueCount is lower than totalGenerated exactly when some code was handed out more
            // than once. For example, 100 generated with 98 unique means two duplicates.
            return new
            {
                ruleCode = ruleCode,
                concurrentCount = concurrentCount,
                loopCountPerConcurrent = loopCount,
                totalExpectedCount = concurrentCount * loopCount,
                successCount = successCount,
                failCount = failCount,
                elapsedMs = stopwatch.ElapsedMilliseconds,
                avgTimePerCall = (double)stopwatch.ElapsedMilliseconds / (concurrentCount * loopCount),
                sampleResults = results.Take(10).ToList(),
                totalGenerated = results.Count,
                uniqueCount = results.Distinct().Count(),
                errors = errors.ToList()
            };
        }

        /// <summary>
        /// 测试Redis分布式锁竞争
        /// </summary>
        /// <param name="lockKey">锁的Key</param>
        /// <param name="loopCount">测试次数</param>
        /// <param name="lockTimeoutMs">锁超时时间(毫秒)</param>
        /// <returns></returns>
        [HttpPost("TestRedisLock")]
        [AllowAnonymous]
        public async Task<object> TestRedisLock(string lockKey = "test_lock", int loopCount = 100, int lockTimeoutMs = 5000)
        {
            var stopwatch = global::System.Diagnostics.Stopwatch.StartNew();
            int lockAcquireSuccessCount = 0;
            int lockAcquireFailCount = 0;
            var errors = new List<string>();

            // Acquisitions in one request are sequential, and each lock is released before the
            // next attempt. Contention therefore comes only from other callers using the same
            // lockKey at the same time.
            for (int i = 0; i < loopCount; i++)
            {
                try
                {
                    // The lock is held for the using block, about a 10 ms delay, and released on
                    // dispose. A failure to acquire surfaces as an exception recorded below.
                    using (Redis.Lock(lockKey, lockTimeoutMs))
                    {
                        lockAcquireSuccessCount++;
                        // 模拟锁内操作
                        await Task.Delay(10);
                    }
                }
                catch (Exception ex)
                {
                    errors.Add($"第{i + 1}次获取锁失败: {ex.Message}");
                    lockAcquireFailCount++;
                }
            }

            stopwatch.Stop();

            return new
            {
                lockKey = lockKey,
                lockTimeoutMs = lockTimeoutMs,
                loopCount = loopCount,
                lockAcquireSuccessCount = lockAcquireSuccessCount,
                lockAcquireFailCount = lockAcquireFailCount,
                elapsedMs = stopwatch.ElapsedMilliseconds,
                avgTimePerOperation = (double)stopwatch.ElapsedMilliseconds / loopCount,
                errors = errors
            };
        }

        /// <summary>
        /// 测试Redis缓存读写基本操作
        /// </summary>
        /// <param name="loopCount">测试次数</param>
        /// <returns></returns>
        [HttpPost("TestRedisBasicOps")]
        [AllowAnonymous]
        public async Task<object> TestRedisBasicOps(int loopCount = 1000)
        {
            var stopwatch = global::System.Diagnostics.Stopwatch.StartNew();
            int setSuccessCount = 0;
            int getSuccessCount = 0;
            var errors = new List<string>();

            for (int i = 0; i < loopCount; i++)
            {
                try
                {
                    // Each iteration uses its own key, and the value includes the current ticks,
                    // so a stale value from an earlier run would not compare equal.
                    var key = $"test_key_{i}";
                    var value = $"test_value_{DateTime.Now.Ticks}_{i}";

                    // 测试写入
                    await Redis.SetAsync(key, value, 300); // 5分钟过期
                    // setSuccessCount rises as soon as the set returns. If the get or delete then
                    // throws, the set is counted but the get is not.
                    setSuccessCount++;

                    // 测试读取
                    var getValue = await Redis.GetAsync(key);
                    // Only an exact match with the written value counts as a successful read.
                    if (getValue == value)
                    {
                        getSuccessCount++;
                    }

                    // 清理测试数据
                    await Redis.DelAsync(key);
                }
                catch (Exception ex)
                {
                    errors.Add($"第{i + 1}次操作失败: {ex.Message}");
                }
            }

            stopwatch.Stop();

            // avgTimePerSetGet divides by twice the loop count, treating each iteration as one set
            // and one get. For example, 1000 loops in 2000 ms give 2 ms per iteration and 1 ms per
            // set/get.
            return new
            {
                loopCount = loopCount,
                setSuccessCount = setSuccessCount,
                getSuccessCount = getSuccessCount,
                elapsedMs = stopwatch.ElapsedMilliseconds,
                avgTimePerOperation = (double)stopwatch.ElapsedMilliseconds / loopCount,
                avgTimePerSetGet = (double)stopwatch.ElapsedMilliseconds / (loopCount * 2),
                errors = errors
            };
        }

        /// <summary>
        /// 测试Redis连接状态
        /// </summary>
        /// <returns></returns>
        [HttpPost("TestRedisConnection")]
        [AllowAnonymous]
        public async Task<object> TestRedisConnection()
        {
            try
            {
                // 测试基本连接和操作
                var testKey = $"connection_test_{DateTime.Now.Ticks}";
                // The key includes the current ticks, so repeated calls do not share a key. The
                // 60-second expiry removes it even if the delete is not reached.
                var testValue = "test_connection_value";

                // 写入测试数据
                await Redis.SetAsync(testKey, testValue, 60);

                // 读取测试数据
                var getValue = await Redis.GetAsync(testKey);

                // 删除测试数据
                await Redis.DelAsync(testKey);

                // 测试Redis响应延迟
                var ping = Redis.Ping();

                // Reaching this return means the set, get, delete and ping all completed. The read
                // test reports success only when the value read back equals the one written.
                return new
                {
                    connectionStatus = "正常",
                    pingLatency = ping,
                    writeTest = "成功",
                    readTest = getValue == testValue ? "成功" : "失败",
                    serverTime = DateTime.Now
                };
            }
            catch (Exception ex)
            {
                // Any exception from the Redis calls is returned as an "abnormal" status with its
                // message and stack trace instead of propagating.
                return new
                {
                    connectionStatus = "异常",
                    errorMessage = ex.Message,
                    stackTrace = ex.StackTrace,
                    serverTime = DateTime.Now
                };
            }
        }

        /// <summary>
        /// 测试编码规则跨天重置功能
        /// </summary>
        /// <param name="ruleCode">编码规则</param>
        /// <param name="serialName">流水号名称</param>
        /// <param name="testCount">测试次数</param>
        /// <returns></returns>
        [HttpPost("TestDailyReset")]
        public async Task<object> TestDailyReset(string ruleCode = "test2", string serialName = null, int testCount = 5)
        {
            // allCodes collects the codes from both batches so duplicates across them can be
            // found. It is also returned as partialCodes if a later call throws.
            var results = new List<object>();
            var allCodes = new List<string>();

            try
            {
                // 第一天生成编码
                var day1Codes = new List<string>();
                Console.WriteLine($"=== 第一天测试 ({DateTime.Now:yyyy-MM-dd HH:mm:ss}) ===");

                for (int i = 0; i < testCount; i++)
                {
                    // serialName is passed through as given, including null. The "默认" (default)
                    // label applies only to the returned summary.
                    var code = await _sysCodeRuleMainService.GenerateCodeAsync(ruleCode, serialName);
                    day1Codes.Add(code);
                    allCodes.Add(code);
                    Console.WriteLine($"第一天第{i + 1}次生成: {code}");
                }

                results.Add(new
                {
                    day = "第一天",
                    date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    codes = day1Codes,
                    totalCount = day1Codes.Count,
                    uniqueCount = day1Codes.Distinct().Count(),
                    hasDuplicates = day1Codes.Count != day1Codes.Distinct().Count()
                });

                // 模拟跨天（实际测试中可以手动修改数据库日期）
                Console.WriteLine("\n=== 模拟跨天场景 ===");
                Console.WriteLine("提示：为了真实测试跨天场景，需要手动修改数据库中的LastResetDate为昨天，然后再次调用此接口");

                // 第二天生成编码（同一天再次调用，用于对比）
                var day2Codes = new List<string>();
                Console.WriteLine($"\n=== 第二天测试 ({DateTime.Now:yyyy-MM-dd HH:mm:ss}) ===");
                Console.WriteLine("注意：如果未修改LastResetDate，流水号会继续递增而不是重置");

                // Both batches run within the same request and so on the same day. This second
                // batch therefore continues the first batch's sequence unless the stored reset
                // date was changed before the call.
                for (int i = 0; i < testCount; i++)
                {
                    var code = await _sysCodeRuleMainService.GenerateCodeAsync(ruleCode, serialName);
                    day2Codes.Add(code);
                    allCodes.Add(code);
                    Console.WriteLine($"第二天第{i + 1}次生成: {code}");
                }

                // hasDuplicates compares the batch size with its distinct count. For example, 5
                // codes with 4 distinct give true.
                results.Add(new
                {
                    day = "第二天",
                    date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    codes = day2Codes,
                    totalCount = day2Codes.Count,
                    uniqueCount = day2Codes.Distinct().Count(),
                    hasDuplicates = day2Codes.Count != day2Codes.Distinct().Count()
                });

                // 检查所有编码是否有重复
                var duplicates = allCodes.GroupBy(x => x).Where(g => g.Count() > 1).Select(g => new { code = g.Key, count = g.Count() }).ToList();

                // duplicates lists each code that appears more than once across both batches, with
                // its count. hasAnyDuplicates is simply whether that list is non-empty.
                return new
                {
                    ruleCode = ruleCode,
                    serialName = serialName ?? "默认",
                    testCount = testCount,
                    totalGenerated = allCodes.Count,
                    totalUnique = allCodes.Distinct().Count(),
                    hasAnyDuplicates = duplicates.Any(),
                    duplicates = duplicates,
                    testResults = results,
                    message = "此测试模拟跨天场景。要真实测试，请在两次调用之间手动修改数据库LastResetDate为昨天，或等待真实跨天后测试。"
                };
            }
            catch (Exception ex)
            {
                // On an exception, the codes and batch summaries gathered so far are returned with
                // the error instead of being lost.
                return new
                {
                    hasError = true,
                    errorMessage = ex.Message,
                    stackTrace = ex.StackTrace,
                    partialCodes = allCodes,
                    testResults = results
                };
            }
        }
    }
}
