/*
 * Provides diagnostic and test HTTP endpoints under api/test. Three of them hash a password query
 * value with MD5 and return null unless it matches a fixed hash; behind that check they expose
 * configuration values, per-tenant cached code info and the in-memory SQL log. Reset is gated
 * instead by today's date and clears Redis keys and that SQL log. The remaining endpoints send a
 * sample notice, print sample data, return server time, request a code number, or write and read
 * CurrentUserInfo.TempValue. XSetting is the object GetSettings returns.
 */
using Furion.DataEncryption;
using Furion.DatabaseAccessor;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Norlavo.SYS.Application.Notice;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Redis;
using Microsoft.AspNetCore.Http.Features;
using System.IO.Compression;
using Furion;
using System.Security.Claims;
using Microsoft.AspNetCore.SignalR;
using Norlavo.SYS.Core.Service;
using Newtonsoft.Json.Linq;
using System.Runtime.Intrinsics.X86;
using System.Runtime.ExceptionServices;
using OnceMi.AspNetCore.OSS;
using Microsoft.Extensions.Options;
using Norlavo.SYS.Core.MQ;
using Microsoft.Extensions.Primitives;
using System.Reflection;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// The Route attribute makes each action's path relative to api/test, so GetServerTime answers
    /// GET api/test/ddd.
    /// </summary>
    [ApiDescriptionSettings("SaaS", Name = "测试接口", Order = 100)]
    [Route("api/test")]

    public class TestService : IDynamicApiController, ITransient
    {
        private readonly IRepository<SysMenu> _sys_MenuRep;
        private readonly IRepository<SysDictType> _sys_Dict_TypeRep;
        private readonly IRepository<SysDictData> _sys_Dict_DataRep;
        private readonly ISysTenantService _sysTenantService;
        private readonly ICodeGenConfigService _codegen;
        private readonly ISysAssNumService _sysAssNumService;
        private readonly IPrintService _printService;
        private readonly ISendMessageService _sendMessageService;
        private readonly ISysNoticeService _noticeService;
        /// <summary>
        /// Furion's ITransient registers the class with a transient lifetime, so the container
        /// builds a new instance with these dependencies each time it is resolved.
        /// </summary>
        public TestService(IRepository<SysMenu> sys_MenuRep, IRepository<SysDictType> sys_Dict_TypeRep, IRepository<SysDictData> sys_Dict_DataRep, ISysTenantService sysTenantService, ICodeGenConfigService codegen, IPrintService printService, ISendMessageService sendMessageService, ISysNoticeService noticeService, ISysAssNumService sysAssNumService              )
        {
            _sys_MenuRep = sys_MenuRep;
            _sys_Dict_TypeRep = sys_Dict_TypeRep;
            _sys_Dict_DataRep = sys_Dict_DataRep;
            _sysTenantService = sysTenantService;
            _codegen = codegen;
            _printService = printService;
            _sendMessageService = sendMessageService;
            _noticeService = noticeService;
            _sysAssNumService = sysAssNumService;
        }

        [HttpGet("ttt")]
        [AllowAnonymous]
        public async Task<XnRestfulResult<string>> SendTestNotice()
        {

            // The result is created as a failure with message "审核失败" and is returned unchanged,
            // whatever AddNotice does.
            XnRestfulResult<string> result = new() { Success = false, Message = "审核失败" };

            // The task from AddNotice is discarded with `_ =`, so the response is sent without
            // waiting for the notice to be added.
            _ = this._noticeService.AddNotice(new AddNoticeInput { 
                Title="xxx",
                Content="dddddd",
                NoticeUserIdList=new List<long>{ 548999839907909 },
                Status=NoticeStatus.已发布,
                Type=1
            });

            return result;
        }

         
        [HttpGet("aaa")]
        public async Task<object> GetSettings(string password)
        {
            // The password is hashed with both optional flags set to false. Any value whose hash
            // differs from the constant makes the method return null before any setting is read.
            var ss = MD5Encryption.Encrypt(password, false, false);
            if (ss != "PASSWORD_HASH_PLACEHOLDER")
            {
                return null;
            }

            XSetting x = new XSetting();
            // If a DbSet key is missing, concatenating its null value yields an empty segment. For
            // example, MasterDb "m" with PublicDb absent gives
            // "MasterDb：m；PublicDb：；SaaSPrefix：…".
            x.DbSetting = "MasterDb：" + App.Configuration["DbSet:MasterDb"] + "；PublicDb：" + App.Configuration["DbSet:PublicDb"] + "；SaaSPrefix：" + App.Configuration["DbSet:SaaSPrefix"];
            x.RedisSetting = App.Configuration["Cache:RedisConnectionString"];
            x.RedisPrefix = App.Configuration["Cache:InstanceName"];
            x.DbCoon = App.Configuration["ConnectionStrings:DefaultConnection"];
            x.Tenant = await this._sysTenantService.GetTenantListNoToken();
            x.OpenLog = App.Configuration["DbSet:SqlLog"];


            // This reads the version of the assembly that contains TestService.
            x.SysVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            return x;

        }

        [HttpGet("bbb")]
        public async Task<object> GetCachedCodeInfo(long mid, string password)
        {
            var ss = MD5Encryption.Encrypt(password, false, false);
            if (ss != "PASSWORD_HASH_PLACEHOLDER")
            {
                return null;
            }

            List<SysTenant> ts = await this._sysTenantService.GetTenantListNoToken();

            List<SysCodeInfo> lst = new List<SysCodeInfo>();

            foreach (SysTenant t in ts)
            {
                // The key has the form codeinfo_{tenantId}_{mid}. For tenant 5 and mid 12 it is
                // "codeinfo_5_12". Get's result is added for every tenant, so the list has one
                // entry per tenant, in tenant order.
                string currediskey = "codeinfo_" + t.Id.ToString() + "_" + mid.ToString();
                SysCodeInfo info = RedisHelper.Get<SysCodeInfo>(currediskey);
                lst.Add(info);
            }

            return lst;

        }

        [HttpGet("ccc")]
        public async Task<object> GetSqlLog(string password)
        {
            var ss = MD5Encryption.Encrypt(password, false, false);
            if (ss != "PASSWORD_HASH_PLACEHOLDER")
            {
                return null;
            }

            // This returns the shared SqlLog.Entries collection itself, not a copy.
            return SqlLog.Entries;
        }

        [HttpGet("ddd")]
        [AllowAnonymous]
        public Task<DateTime> GetServerTime()
        {
            // This is the server's local time, not UTC.
            return Task.FromResult(DateTime.Now);
        }

        [HttpGet("reset")]
        public Task<object> Reset([FromQuery] string p)
        {



            // After trimming, p must equal the server's local date in yyyy-MM-dd form. Any other
            // value, including empty, returns "接口失效" and leaves the cache untouched.
            if (string.IsNullOrWhiteSpace(p) || p.Trim() != DateTime.Now.ToString("yyyy-MM-dd"))
            {
                return Task.FromResult<object>("接口失效");
            }
            else
            {
                // If Cache:InstanceName is missing, the instance is empty and the pattern "*"
                // matches every key.
                var instance = Furion.App.Configuration["Cache:InstanceName"] ?? string.Empty;
                var keys = RedisHelper.Keys(instance + "*");

                foreach (var k in keys)
                {
                    // When an instance prefix is set, it is removed before Del. For example, with
                    // instance "app:" the key "app:x" becomes "x".
                    var key = string.IsNullOrEmpty(instance) ? k : k.Substring(instance.Length);
                    RedisHelper.Del(key);
                }

                // The SQL log is replaced with a new empty list, not cleared in place.
                SqlLog.Entries = new List<SqlLogEntry>();

                // The reported count is the number of keys the pattern matched, not a count of
                // confirmed deletions.
                return Task.FromResult<object>("清空了：" + keys.Length.ToString() + "缓存");
            }

        }


        [HttpGet("eee")]
        [AllowAnonymous]
        public async Task<object> SetTempValue()
        {
            // A timestamp string is stored in CurrentUserInfo.TempValue. Calling eee and then fff
            // shows whether that value persists across requests.
            CurrentUserInfo.TempValue = DateTime.Now.ToString();
            return CurrentUserInfo.TempValue;
        }

        [HttpGet("fff")]
        [AllowAnonymous]
        public async Task<object> GetTempValue()
        {
            return CurrentUserInfo.TempValue;
        }


        [HttpGet("ggg")]
        public async Task<object> GetTestCode()
        {
            // This asks for the coded info of the rule "ASNOrder_Code", with an empty string as
            // the second argument.
            return await _sysAssNumService.GetCodedInfo("ASNOrder_Code", "");
        }

        [HttpGet("TestPrint")]
        [AllowAnonymous]
        public async Task<object> TestPrint()
        {
            PrintDto dto=new PrintDto();
            dto.PrinterCode = "TestDemo";
            dto.Template = "test";
            dto.PrintUser = "Demo";
            List<object> dtoData=new List<object>();
            // The two rows are anonymous objects with different shapes, because the second lacks
            // Mail and Demo. Both are passed to BarTenderPrint in one list.
            dtoData.Add(new { Name = "张三", Age = 18, Sex = "男", Address = "北京", Phone = "12345678901", Mail = "12345678901@mail.example" ,Demo="备注" });
            dtoData.Add(new { Name = "李四", Age = 19, Sex = "女", Address = "上海", Phone = "12345678902" });
            dto.Data = dtoData;
            return await _printService.BarTenderPrint(dto);
        
        }


    }


    /// <summary>
    /// GetSettings never assigns TenantId or UserId, so in its result they stay 0.
    /// </summary>
    public class XSetting
    {
        public string DbSetting { get; set; }
        public string RedisSetting { get; set; }

        public string RedisPrefix { get; set; }
        public string DbCoon { get; set; }
        public List<SysTenant> Tenant { get; set; }

        public string OpenLog { get; set; }

        public long TenantId { get; set; }

        public long UserId { get; set; }

        public string SysVersion { get; set; }
    }

}
