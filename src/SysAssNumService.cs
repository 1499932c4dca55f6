/*
 * Generates configured document numbers and exposes CRUD endpoints for the rules that drive them.
 * GetCodedInfo takes a per-code Redis lock, loads the rule row by code and dispatches on its numod
 * value to YitIdHelper, GetPureNum or GetDateNum. The two helpers read the stored next serial
 * (nunex), last date text (cudat) and first-use flag (nflag). They build prefix plus optional date
 * plus serial, write the advanced state back through the repository and detach the entity. The
 * lock in GetCodedInfo serialises this read-modify-write; the public helpers take no lock
 * themselves.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Redis;
using Norlavo.SYS.Core.Util;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 编码配置服务
    /// </summary>
    [ApiDescriptionSettings("自己的业务", Name = "SysAssNum", Order = 100)]
    [Route("api/SysAssNum")]
    public class SysAssNumService : ISysAssNumService, IDynamicApiController, ITransient
    {
        /// <summary>
        /// Both the CRUD endpoints and the number generators read and write rule rows through this
        /// repository on the master database.
        /// </summary>
        private readonly IRepository<SysAssNum, MasterDbContextLocator> _sysAssNumRep;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Resolved from the service provider on every access instead of being stored, so each use
        /// in GetCodedInfo goes through RedisClientHelper.
        /// </summary>
        private RedisClient Redis => RedisClientHelper.GetRequiredClient(_serviceProvider);

        /// <summary>
        /// 初始化编码配置服务
        /// </summary>
        public SysAssNumService(IRepository<SysAssNum, MasterDbContextLocator> sysAssNumRep,
            IServiceProvider serviceProvider
            )
        {
            _sysAssNumRep = sysAssNumRep;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// 分页查询编码配置
        /// </summary>
        /// <param name="input">输入参数</param>
        /// <returns></returns>
        [HttpGet("page")]
        public async Task<PageResult<SysAssNum>> Page([FromQuery] SysAssNumSearch input)
        {
            // Each conditional Where applies its filter only when its boolean is true, so empty
            // search fields don't narrow the results. code and numod match by substring; the other
            // fields match exactly. The tenant clause keeps the caller's tenant rows, plus tenant
            // 0 rows for a super admin, and rows flagged IsDeleted are excluded.
            var query = _sysAssNumRep.DetachedEntities.Where(!string.IsNullOrEmpty(input.code), u => u.code.Contains(input.code))
                          .Where(!string.IsNullOrEmpty(input.numod), u => u.numod.Contains(input.numod))
                          .Where(!string.IsNullOrEmpty(input.nupre), u => u.nupre == input.nupre)
                          .Where(u => u.TenantId == CurrentUserInfo.TenantId || (CurrentUserInfo.IsSuperAdmin && u.TenantId == 0))
                          .Where(!string.IsNullOrEmpty(input.nunex), u => u.nunex == input.nunex)
                          .Where(input.nulen != null, u => u.nulen == input.nulen)
                          .Where(!string.IsNullOrEmpty(input.cudat), u => u.cudat == input.cudat)
                          .Where(!string.IsNullOrEmpty(input.notes), u => u.notes == input.notes)
                          .Where(u => u.IsDeleted != true)
                          ;

            // Sorting is built by PageInputOrder from the input with Id passed as the column
            // argument, then one page is taken using PageNo and PageSize.
            var sysAssNums = await query.OrderBy(PageInputOrder.OrderBuilder(input, "Id", true)).ProjectToType<SysAssNum>().ToADPagedListAsync(input.PageNo, input.PageSize);
            return sysAssNums;
        }

        /// <summary>
        /// 增加编码配置
        /// </summary>
        /// <param name="input">增加编码配置输入参数</param>
        /// <returns></returns>
        [HttpPost("add")]
        public async Task Add(AddSysAssNumInput input)
        {
            // A new rule always starts with nflag true, so the first GetDateNum or GetPureNum call
            // emits the initial serial instead of reading nunex.
            input.nflag = true;
            var sysAssNum = input.Adapt<SysAssNum>();
            await _sysAssNumRep.InsertAsync(sysAssNum);
        }

        /// <summary>
        /// 删除编码配置
        /// </summary>
        /// <param name="input">删除编码配置输入参数</param>
        /// <returns></returns>
        [HttpPost("delete")]
        public async Task Delete(DeleteSysAssNumInput input)
        {
            // An unknown Id throws D1004; otherwise the row is physically removed rather than
            // flagged, so Page's IsDeleted filter never sees it.
            var sysAssNum = await _sysAssNumRep.FirstOrDefaultAsync(u => u.Id == input.Id) ?? throw Oops.Oh(ErrorCode.D1004);
            await _sysAssNumRep.DeleteAsync(sysAssNum);   //真删除
        }

        /// <summary>
        /// 更新编码配置
        /// </summary>
        /// <param name="input">更新编码配置输入参数</param>
        /// <returns></returns>
        [HttpPost("edit")]
        public async Task Update(UpdateSysAssNumInput input)
        {
            // Existence is checked by count first, so an unknown Id raises UpdateDataNotExist
            // rather than attempting the update.
            var isExist = await _sysAssNumRep.CountAsync(u => u.Id == input.Id);
            if (isExist == 0) throw Oops.Oh(ErrorCode.UpdateDataNotExist);
            var sysAssNum = input.Adapt<SysAssNum>();
            // With ignoreNullValues, properties left null in the input are not written, so a
            // partial edit keeps the stored values.
            await _sysAssNumRep.UpdateNowAsync(sysAssNum, ignoreNullValues: true);
        }

        /// <summary>
        /// 获取编码配置详情
        /// </summary>
        /// <param name="input">编码配置详情输入参数</param>
        /// <returns></returns>
        [HttpGet("detail")]
        public async Task<SysAssNumOutput> Get([FromQuery] QueryeSysAssNumInput input)
        {
            return (await _sysAssNumRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == input.Id)).Adapt<SysAssNumOutput>();
        }

        /// <summary>
        /// 获取编码配置列表
        /// </summary>
        /// <param name="input">请求参数</param>
        /// <returns></returns>
        [HttpGet("list")]
        public async Task<List<SysAssNumOutput>> List([FromQuery] SysAssNumInput input)
        {
            return await _sysAssNumRep.DetachedEntities.ProjectToType<SysAssNumOutput>().ToListAsync();
        }

        /// <summary>
        /// 获取编码含日期
        /// </summary>
        /// <param name="num">编码配置</param>
        /// <param name="dateType">日期格式</param>
        /// <param name="isrefresh">为真时编码中不拼接日期</param>
        /// <param name="str">日期后附加的字符</param>
        /// <param name="resetCycle">重置周期，m 为按月</param>
        /// <returns>生成的编码</returns>
        public async Task<string> GetDateNum(SysAssNum num, string dateType, bool isrefresh = false, string str = "", string resetCycle = "")
        {
            // nflag is nullable, and reading Value throws if it is null. True means the rule has
            // never produced a number.
            if (num.nflag.Value)//首次生成直接按初始编号生成返回，并按顺序生成下一个编号
            {
                string firstSerialNum = NumUtil.GetFirstSerialNum(num.nulen);//初始化第一个编号
                var nextSerialNum = NumUtil.getNextSerialNum(firstSerialNum);//第二个编号
                var curDate = DateTime.Now.ToString(dateType);//系统当前日期描述
                // The result is the prefix (empty when nupre is null), then the date text and str
                // unless isrefresh is set, then the serial. For example, with dateType yyMM,
                // prefix A and str X, the result is A, four date digits, X, then the serial.
                var back = ((num.nupre == null ? "" : num.nupre) + (isrefresh ? "" : (curDate + str)) + (firstSerialNum));//实际返回
                num.nunex = nextSerialNum;//按顺序生成下一个编号
                num.cudat = curDate;//按顺序生成下一个编号
                num.nflag = false;
                // The row is saved with nunex already set to the serial after the one returned,
                // cudat set to today's text and nflag cleared, so the next call takes the else
                // branch.
                await _sysAssNumRep.UpdateNowAsync(num);
                // The instance was loaded untracked and UpdateNowAsync attaches it. Detaching it
                // afterwards lets a later call load and update a fresh instance with the same key
                // without a tracking conflict.
                _sysAssNumRep.Entry(num).State = EntityState.Detached;//临时修复bug，先在codefirst里面卸载实体
                return back;
            }
            else//不是首次进入
            {
                string cudat = num.cudat;//编号最近更新的日期
                string sysCurDate = DateTime.Now.ToString(dateType);//系统当前日期描述
                var isReset = false;
                // In m mode only the yyyyMM prefix of cudat is compared, so any cudat in the
                // current month matches even though dateType is day-level. Otherwise the whole
                // formatted date must equal cudat.
                if (resetCycle == "m")//如果是按月重置编号
                {
                    //如果编号的最扣更新日期的月份不是当前月份，则应当重置编号
                    isReset = cudat != null && cudat.StartsWith(DateTime.Now.ToString("yyyyMM"));
                }
                else
                {
                    //日期相等则编号不用重新计算
                    isReset = cudat == sysCurDate;
                }
                // On a match the sequence continues: the stored nunex is returned and advanced,
                // and cudat is left unchanged. Without a match the sequence restarts at the first
                // serial.
                if (isReset)
                {
                    string nextseq = num.nunex;//重新计算日期相等则下次生成的编号应该是当前编号

                    var nextSerialNum = NumUtil.getNextSerialNum(nextseq);//按顺序生成下一个编号
                    var back = ((num.nupre == null ? "" : num.nupre) + (isrefresh ? "" : (sysCurDate + str)) + (nextseq));//实际返回
                    num.nunex = nextSerialNum;
                    await _sysAssNumRep.UpdateNowAsync(num);
                    _sysAssNumRep.Entry(num).State = EntityState.Detached;//临时修复bug，先在codefirst里面卸载实体
                    return back;
                }
                else
                {
                    // This restart branch runs when cudat is null or no longer matches; it repeats
                    // the first-use steps using sysCurDate and stores that date as the new cudat.
                    string firstSerialNum = NumUtil.GetFirstSerialNum(num.nulen);//初始化第一个编号
                    var nextSerialNum = NumUtil.getNextSerialNum(firstSerialNum);//按顺序生成下一个编号
                    var back = ((num.nupre == null ? "" : num.nupre) + (isrefresh ? "" : (sysCurDate + str)) + (firstSerialNum));//实际返回
                    num.nunex = nextSerialNum;//按顺序生成下一个编号
                    num.cudat = sysCurDate;
                    num.nflag = false;
                    await _sysAssNumRep.UpdateNowAsync(num);
                    _sysAssNumRep.Entry(num).State = EntityState.Detached;//临时修复bug，先在codefirst里面卸载实体
                    return back;
                }
            }
        }

        /// <summary>
        /// 获取不含日期的编码
        /// </summary>
        /// <param name="num">编码配置</param>
        /// <returns>生成的编码</returns>
        public async Task<string> GetPureNum(SysAssNum num)
        {
            // Same first-use rule as GetDateNum, but the result is only prefix plus serial, and
            // cudat is never read or set, so the sequence never restarts by date.
            if (num.nflag.Value)
            {
                string firstSerialNum = NumUtil.GetFirstSerialNum(num.nulen);
                var nextSerialNum = NumUtil.getNextSerialNum(firstSerialNum);
                num.nunex = nextSerialNum;
                num.nflag = false;
                await _sysAssNumRep.UpdateNowAsync(num);
                _sysAssNumRep.Entry(num).State = EntityState.Detached;
                return ((num.nupre == null ? "" : num.nupre) + (firstSerialNum));
            }
            // Later calls return the stored nunex and persist its successor; the inner block only
            // scopes nextSerialNum.
            string nextseq = num.nunex;
            {
                var nextSerialNum = NumUtil.getNextSerialNum(nextseq);
                num.nunex = nextSerialNum;
            }
            await _sysAssNumRep.UpdateNowAsync(num);
            _sysAssNumRep.Entry(num).State = EntityState.Detached;
            return ((num.nupre == null ? "" : num.nupre) + nextseq);
        }

        /// <summary>
        /// 获取预配置的编码
        /// </summary>
        /// <param name="code">编码规则代码</param>
        /// <param name="str">日期后附加的字符</param>
        /// <returns>生成的编码</returns>
        public async Task<string> GetCodedInfo(string code, string str = "")
        {
            // 使用Redis锁防止并发生成重复编号
            var lockKey = $"lock:assnum:{code}";
            // The random token marks this call as the lock owner and is passed again when the lock
            // is released.
            var lockValue = Guid.NewGuid().ToString("N");
            var lockExpireSeconds = 5 ; // 锁过期时间5秒
            var maxRetries = 3; // 最大重试次数
            var retryCount = 0;
            var lockAcquired = false;

            // 尝试获取锁（带重试）
            while (retryCount < maxRetries && !lockAcquired)
            {
                // With Nx, the set succeeds only when the key is absent, and the 5-second expiry
                // frees a lock that is never released. With 3 attempts and a 100 ms pause after
                // each of the first two failures, waiting lasts about 200 ms plus round trips.
                lockAcquired = await Redis.SetAsync(lockKey, lockValue, lockExpireSeconds, RedisExistence.Nx);
                if (!lockAcquired)
                {
                    retryCount++;
                    if (retryCount < maxRetries)
                    {
                        // 等待100ms后重试
                        await Task.Delay(100);
                    }
                }
            }

            // After three failed attempts a plain Exception is thrown, and no rule is read or
            // changed.
            if (!lockAcquired)
            {
                // 获取锁失败，抛出异常让调用方自行重试
                throw new Exception($"获取编码规则[{code}]的锁失败,请稍后重试");
            }

            // The lookup and generation run inside try, so the finally block releases the lock
            // even when the rule is missing, its format is unsupported or a save fails.
            try
            {
                //查询编号格式
                var num = await _sysAssNumRep
                        .DetachedEntities.Where(t => t.code == code)
                        .FirstOrDefaultAsync();

                if (num == null)
                {
                    throw Oops.Oh($"未配置该编码规则[{code}],请配置后再进行后续操作！");
                }

                string number = "";
                // numod is matched as an exact, case-sensitive string, and an unlisted value
                // throws. uuid returns a numeric id from YitIdHelper and leaves the rule's
                // counters untouched.
                switch (num.numod)
                {
                    case "uuid":
                        number = YitIdHelper.NextId().ToString();
                        break;

                    case "nodate":
                        number = await GetPureNum(num);
                        break;

                    // Because isrefresh is true, the date is left out of the number while cudat is
                    // still compared by day, so the serial restarts daily without showing the
                    // date.
                    case "resetnodatebydya":
                        number = await GetDateNum(num, "yyyyMMdd", true);
                        break;

                    // Month mode puts a day-level date in the number, but the serial continues
                    // across the days of one month.
                    case "yyyymmdd-m":
                        number = await GetDateNum(num, "yyyyMMdd", false, "", "m");
                        break;

                    case "yyyymmdd":
                        number = await GetDateNum(num, "yyyyMMdd");
                        break;

                    case "yymmdd":
                        number = await GetDateNum(num, "yyMMdd");
                        break;
                    case "yyyymm":
                        number = await GetDateNum(num, "yyyyMM");
                        break;
                    case "yymm":
                        number = await GetDateNum(num, "yyMM");
                        break;
                    // This is the only format that passes the caller's str, which goes between the
                    // yyMM date and the serial.
                    case "yymmxx":
                        number = await GetDateNum(num, "yyMM", false, str);
                        break;
                    case "yy":
                        number = await GetDateNum(num, "yy");
                        break;
                    default:
                        throw Oops.Oh($"编码规则[{code}]的格式[{num.numod}]不支持");
                }
                return number;
            }
            finally
            {
                // 释放锁（安全地删除锁）
                try
                {
                    // The owner token is handed to DelIfEqualAsync so the release is tied to this
                    // call's own lock value; any error here is printed to the console and
                    // swallowed, leaving the returned number or the original exception intact.
                    await Redis.DelIfEqualAsync(lockKey, lockValue);
                }
                catch (Exception ex)
                {
                    // 锁释放失败不影响业务，忽略
                    Console.WriteLine($"Redis锁释放异常(不影响业务): {ex.Message}");
                }
            }
        }
    }
}
