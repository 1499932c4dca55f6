/*
 * Serves HTTP endpoints that read and edit the column definitions of code generator configs, and
 * caches them in Redis per tenant and menu. GenerateCodeInfo loads a generator record with its
 * column rows on a cache miss, and GetCodeInfo reshapes that result into the DTO the client edits.
 * Update takes the edited DTO back and normalizes and trims each row. It rejects duplicate names
 * per display area and checks names against the live table schema through GetColumnName. It then
 * writes the header through a partial update and the rows through built SQL text, with
 * EscapeSqlText doubling quotes. DelAndAddList rebuilds all rows of a generator from a table
 * column list, and Delete removes them.
 */
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using NPOI.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Norlavo.SYS.Application.Service.Common.BasicService.Dto;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Redis;
using Norlavo.SYS.Core.Util;
using Norlavo.SYS.WMS.Application.SaaS;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 代码生成业务实现层
    /// </summary>
    [ApiDescriptionSettings("CodeGenConfig", Order = 100), Route("api")]
    public class SysCodeGenerateConfigService : ICodeGenConfigService, IDynamicApiController, ITransient
    {
        #region 构造函数

        private readonly IRepository<SysCodeGenConfig> _sysCodeGenConfigRep;                       // 代码生成器列定义表仓储
        private readonly ISysTenantService _sysTenantService;                                      // 处理租户服务
        private readonly IRepository<SysCodeGen> _sysCodeGenRep;                                 // 代码生成器表仓储
        /// <summary>
        /// Low-code field rows. DelAndAddList reads them to pick each column's DtoNetType by field
        /// name.
        /// </summary>
        private readonly IRepository<Furion.Extras.Norlavo.SYS.Entity.SysLowCodeDataBase> _sysLowCodeRep;
        /// <summary>
        /// Storage configs bound to the SaaS context locator, read only by GetStorageConfig.
        /// </summary>
        private readonly IRepository<BasicTableStorage, SaasDbContextLocator> _basicTableStorageRep;
        /// <summary>
        /// Prefix of the GenerateCodeInfo cache key. Update passes the same value to ClearRedis, so
        /// both must keep using this field for the clear to hit the cached entries.
        /// </summary>
        public string rediskey = "codeinfo";
        /// <summary>
        /// Every dependency arrives through the constructor. ITransient makes the container build a
        /// new instance per resolution.
        /// </summary>
        public SysCodeGenerateConfigService(IRepository<SysCodeGenConfig> sysCodeGenConfigRep, ISysTenantService sysTenantService, IRepository<SysCodeGen> sysCodeGenRep, IRepository<BasicTableStorage, SaasDbContextLocator> basicTableStorageRep, IRepository<Furion.Extras.Norlavo.SYS.Entity.SysLowCodeDataBase> sysLowCodeRep)
        {
            _sysTenantService = sysTenantService;
            _sysLowCodeRep = sysLowCodeRep;
            _sysCodeGenConfigRep = sysCodeGenConfigRep;
            _basicTableStorageRep = basicTableStorageRep;
            _sysCodeGenRep = sysCodeGenRep;
        }
        #endregion

        #region 公开接口

        /// <summary>
        /// 列表显示字段分页查询
        /// </summary>
        /// <returns></returns>
        [HttpGet("sysCodeGenerateConfig/list")]
        public async Task<List<CodeGenConfig>> List([FromQuery] CodeGenConfig input)
        {
            // Common columns (WhetherCommon == Y) are hidden from this list.
            var resultlist = await _sysCodeGenConfigRep.DetachedEntities.Where(u => u.CodeGenId == input.CodeGenId && u.WhetherCommon != YesOrNot.Y.ToString())
                    .ProjectToType<CodeGenConfig>().Distinct().OrderBy(p => p.Sort).ToListAsync();
            return resultlist;
        }
        #endregion

        /// <summary>
        /// NonAction keeps this out of the dynamic API. It reads through the Redis cache and
        /// returns the generator record with all its column rows, common ones included, ordered by
        /// Sort.
        /// </summary>
        [NonAction]
        public SysCodeInfo GenerateCodeInfo(long MenuId)
        {
            // The cache key is codeinfo_{tenant}_{menu}, for example codeinfo_5_1001. Update
            // clears entries with the same tenant and menu parts; BasicTable edit and delete and
            // BasicTableStorage delete clear the entries of the form's id.
            string rediskeypre = rediskey + "_" + CurrentUserInfo.TenantId.ToString() + "_" + MenuId.ToString();
            var codeinfo = RedisHelper.Get<SysCodeInfo>(rediskeypre);
            // On a miss the tables are read and the result is stored. No expiry is passed here, so
            // the entry stays until something clears it.
            if (codeinfo == null)
            {
                codeinfo = new SysCodeInfo();
                // The argument may be a menu id or a generator id. A MenuId match is tried first
                // and wins over an Id match.
                var codeGen = _sysCodeGenRep.FirstOrDefault(x => x.MenuId == MenuId);
                if (codeGen == null)
                    codeGen = _sysCodeGenRep.FirstOrDefault(x => x.Id == MenuId);
                // If neither lookup matches, a friendly exception is thrown before anything is
                // cached.
                if (codeGen == null)
                    throw Oops.Oh("配置不存在");
                codeinfo.codeModel = codeGen;
                codeinfo.codeList = _sysCodeGenConfigRep.DetachedEntities.Where(u => u.CodeGenId == codeGen.Id).Distinct().OrderBy(p => p.Sort).ToList();
                // The whole object is cached, so later table edits stay hidden from this method
                // until the key is cleared.
                RedisHelper.Set(rediskeypre, codeinfo);
            }
            return codeinfo;
        }

        /// <summary>
        /// Uses the same read-through cache as GenerateCodeInfo, under the prefix "tablestorage".
        /// Not exposed as an HTTP action.
        /// </summary>
        [NonAction]
        public BasicTableStorage GetStorageConfig(long MenuId)
        {
            string rediskeypre = "tablestorage" + "_" + CurrentUserInfo.TenantId.ToString() + "_" + MenuId.ToString();
            var codeinfo = RedisHelper.Get<BasicTableStorage>(rediskeypre);
            if (codeinfo == null)
            {
                // One query matches the argument against either Id or TableId and takes the first
                // row.
                var codeGen = _basicTableStorageRep.FirstOrDefault(x => x.Id == MenuId || x.TableId == MenuId);
                codeinfo = codeGen;
                if (codeGen == null)
                    throw Oops.Oh("配置不存在");
                // A null or empty ExtendField is read as an empty JSON object, so StorageConfig is
                // never null after a cache miss.
                codeinfo.StorageConfig = JsonConvert.DeserializeObject<Norlavo.SYS.Core.StorageConfig>(string.IsNullOrEmpty(codeGen.ExtendField) ? "{}" : codeGen.ExtendField);
                // The parsed StorageConfig is cached with the entity, so a cache hit returns it
                // without parsing ExtendField again.
                RedisHelper.Set(rediskeypre, codeinfo);
            }
            return codeinfo;
        }

        /// <summary>
        /// 获取代码生成器及其列信息
        /// </summary>
        /// <param name="input">菜单Id</param>
        /// <returns></returns>
        [HttpPost("sysCodeGenerateConfig/CodeInfo")]
        public async Task<CodeInfo> GetCodeInfo(QueryCodeInfoType input)
        {
            // Throws when no generator matches MId, because GenerateCodeInfo does.
            var config = GenerateCodeInfo(input.MId);
            CodeInfo codeInfoList = new CodeInfo();
            var codeGen = config.codeModel;
            // The list keeps the Sort order from GenerateCodeInfo and, unlike List, includes
            // common columns.
            codeInfoList.codelist = config.codeList.Adapt<List<CodeGenConfig>>();
            var info = new CodeGenInfo();
            info.SubItem = codeGen.SubItem;
            info.Id = codeGen.Id;
            // Name is filled from BusName and API from TablePrefix. Update maps API back to
            // TablePrefix but never writes BusName.
            info.Name = codeGen.BusName;
            info.API = codeGen.TablePrefix;
            info.TableName = codeGen.TableName;
            info.DatabaseName = codeGen.DatabaseName;
            info.DetailKey = codeGen.DetailKey;
            info.DetailTableName = codeGen.DetailTableName;
            info.IsOpenImport = codeGen.IsOpenImport;
            info.IsOpenExcel = codeGen.IsOpenExcel;
            info.IsOpenPrint = codeGen.IsOpenPrint;
            info.IsOpenAdd = codeGen.IsOpenAdd;
            info.IsOpenEdit = codeGen.IsOpenEdit;
            info.IsOpenAudit = codeGen.IsOpenAudit;
            info.IsOpenDelete = codeGen.IsOpenDelete;
            info.woPlugin = codeGen.woPlugin;
            info.ExtendField = codeGen.ExtendField;
            codeInfoList.codeModel = info;
            // MId is echoed so the client can send it back to Update, which uses it to build the
            // cache key it clears.
            codeInfoList.MId = input.MId;
            return codeInfoList;
        }

        /// <summary>
        /// 获取代码生成器的姓名、账号的查询条件列表字段
        /// </summary>
        /// <param name="input">菜单Id</param>
        /// <returns></returns>
        [HttpPost("sysCodeGenerateConfig/SearchInfo")]
        public async Task<List<CodeGenConfig>> GetSearchInfo(QueryCodeInfoType input)
        {
            // The lookup tries MenuId first and then Id, as GenerateCodeInfo does. If neither
            // matches, codeGen is null and this line throws. Only query fields are returned,
            // ordered by QuerySort.
            var codeGen = await _sysCodeGenRep.DetachedEntities.FirstOrDefaultAsync(x => x.MenuId == input.MId)
                ?? await _sysCodeGenRep.DetachedEntities.FirstOrDefaultAsync(x => x.Id == input.MId);
            var result = await _sysCodeGenConfigRep.DetachedEntities.Where(u => u.CodeGenId == codeGen.Id && u.QueryWhether == YesOrNot.Y.ToString())
                    .ProjectToType<CodeGenConfig>().Distinct().OrderBy(p => p.QuerySort).ToListAsync();
            return result;
        }

        /// <summary>
        /// 更新代码生成器列定义
        /// </summary>
        /// <param name="codeInfo">代码生成器基础信息及表字段列集合</param>
        /// <returns></returns>
        [HttpPost("sysCodeGenerateConfig/edit")]
        public async Task Update(CodeInfo codeInfo)
        {
            // A null list becomes empty. The header update and cache clear below still run, with
            // no row statements.
            codeInfo.codelist ??= new List<CodeGenConfig>();
            {
                // Provider type defaults to MySql. It selects the escaping rules, whether the
                // schema checks are skipped for Oracle, and the FixSql rewrite.
                String dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";//数据库类型
                // Local helper that binds the provider, so every interpolated value goes through
                // the same EscapeSqlText rules.
                string Escape(object value) => EscapeSqlText(dbProviderType, value);
                //字段值规范化
                foreach (var item in codeInfo.codelist)
                {
                    // Unless DisableCamel is "1", the first letter is lowercased, for example
                    // "UserName" becomes "userName". ColumnName must hold at least one character
                    // here, since index 0 is read.
                    if (App.Configuration["DbSet:DisableCamel"] != "1")
                        item.ColumnName = char.ToLowerInvariant(item.ColumnName[0]).ToString() + item.ColumnName.Substring(1);
                    // Only these effect types override NetType. Any other value keeps the NetType
                    // sent by the client.
                    switch (item.EffectType)
                    {
                        case "decimal":
                            item.NetType = "decimal";
                            break;
                        case "integer":
                            item.NetType = "int";
                            break;
                        case "date":
                        case "dateTime":
                            item.NetType = "dateTime";
                            break;
                    }
                    // The symbolic query types "like" and "==" are stored as the codes "8" and
                    // "0". DelAndAddList writes "==", so such rows change on their first save
                    // here.
                    if (item.QueryType == "like") item.QueryType = "8";
                    if (item.QueryType == "==") item.QueryType = "0";
                    // Reflection fills null properties with defaults, so the SQL below gets text
                    // instead of nulls.
                    foreach (var property in item.GetType().GetProperties())
                    {
                        // Only null values are replaced. An existing empty string or "Y" is kept
                        // as sent.
                        if (property.GetValue(item) != null) continue;
                        if (property.PropertyType == typeof(string))
                        {
                            // The order of tests matters. WhetherExtendField contains "Whether",
                            // so a null there becomes "N" and not "{}".
                            if (property.Name.Contains("Whether", StringComparison.OrdinalIgnoreCase))
                                property.SetValue(item, "N");
                            else if (property.Name.Contains("ExtendField", StringComparison.OrdinalIgnoreCase))
                                property.SetValue(item, "{}");
                            else if (!property.Name.Contains("Lower", StringComparison.OrdinalIgnoreCase))
                                property.SetValue(item, "");
                        }
                        else if (property.PropertyType == typeof(int))
                        {
                            property.SetValue(item, 0);
                        }
                    }
                }
                //验证每个列名trim一下
                codeInfo.codelist.ForEach(a =>
                {
                    // This runs after the null fill, so ColumnComment is at least an empty string
                    // when Trim is called.
                    a.ColumnName = a.ColumnName.Trim();
                    a.ColumnComment = a.ColumnComment.Trim();
                });
                // Deleted rows are ignored. Names are grouped per display area with ordinal
                // comparison, so "code" and "Code" do not collide. Two "code" rows in M01 report
                // area M01.
                var result = codeInfo.codelist.Where(p => p.RowStatus != (int)RowStatus.Delete)
                                         .GroupBy(item => item.WhetherDisplayArea)
                                         .Select(group => new
                                         {
                                             Area = group.Key,
                                             DuplicateCodes = group.GroupBy(i => i.ColumnName)
                                                                    .Where(g => g.Count() > 1)
                                                                    .Select(g => g.Key)
                                                                    .ToList()
                                         })
                                         .Where(result => result.DuplicateCodes.Any())
                                         .ToList();
                if (result.Any())
                {
                    foreach (var item in result)
                    {
                        // The first area with duplicates throws, so only that area's names show in
                        // the message.
                        throw Oops.Oh(item.Area + "出现重复的字段名: " + string.Join(", ", item.DuplicateCodes));
                    }
                }
                else
                {
                    if (!dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase))
                    {//oracle表字段大写,暂时不处理
                        //主表字段验证
                        if (!string.IsNullOrEmpty(codeInfo.codeModel.TableName))
                        {
                            // GetColumnName returns the live columns of the main table. Its
                            // DataTable is searched by COLUMN_NAME, ignoring case, and xn_ rows
                            // are exempt.
                            var tb = GetColumnName(codeInfo.codeModel.DatabaseName, codeInfo.codeModel.TableName).Result;
                            // Non-extended M01 rows must name a real column of the main table.
                            var dsp = codeInfo.codelist.Where(p => p.WhetherDisplayArea == "M01" && p.WhetherExtendField == "N" && p.RowStatus != (int)RowStatus.Delete && !p.ColumnName.StartsWith("xn_", StringComparison.OrdinalIgnoreCase))
                                .Where(item => !tb.AsEnumerable().Any(row => string.Equals(item.ColumnName, row.Field<string>("COLUMN_NAME"), StringComparison.OrdinalIgnoreCase)))
                            .Select(item => item.ColumnName)
                            .ToList();
                            if (dsp.Any())
                                throw Oops.Oh("主表出现非实体字段名: " + string.Join(", ", dsp));
                            // Extended M01 rows must not share a name with a real column.
                            var dmp = codeInfo.codelist.Where(p => p.WhetherDisplayArea == "M01" && p.WhetherExtendField == "Y" && p.RowStatus != (int)RowStatus.Delete && !p.ColumnName.StartsWith("xn_", StringComparison.OrdinalIgnoreCase))
                            .Where(item => tb.AsEnumerable().Any(row => string.Equals(item.ColumnName, row.Field<string>("COLUMN_NAME"), StringComparison.OrdinalIgnoreCase)))
                            .Select(item => item.ColumnName)
                            .ToList();
                            if (dmp.Any())
                                throw Oops.Oh("主表出现非扩展字段名: " + string.Join(", ", dmp));
                        }
                        //明细字段验证
                        if (!string.IsNullOrEmpty(codeInfo.codeModel.SubItem))
                        {
                            // SubItem holds a JSON list of detail tables, each with TableName and
                            // ColumsKeyName.
                            var dmpcolsItems = JsonConvert.DeserializeObject<List<SubItem>>(codeInfo.codeModel.SubItem);
                            // The list position picks the area code: item 0 checks rows in area
                            // S01, and item 9 checks S10.
                            for (int i = 0; i < dmpcolsItems.Count; i++)
                            {
                                // Entries without a TableName skip both detail checks.
                                if (!string.IsNullOrEmpty(dmpcolsItems[i].TableName))
                                {
                                    var tbdmp = GetColumnName(codeInfo.codeModel.DatabaseName, dmpcolsItems[i].TableName).Result;
                                    var dspdmp = codeInfo.codelist.Where(p => p.WhetherDisplayArea == "S" + (i + 1).ToString("D2") && p.WhetherExtendField == "N" && p.RowStatus != (int)RowStatus.Delete && !p.ColumnName.StartsWith("xn_", StringComparison.OrdinalIgnoreCase))
                                    .Where(item => !tbdmp.AsEnumerable().Any(row => string.Equals(item.ColumnName, row.Field<string>("COLUMN_NAME"), StringComparison.OrdinalIgnoreCase)))
                                .Select(item => item.ColumnName)
                                .ToList();
                                    if (dspdmp.Any())
                                        throw Oops.Oh(dmpcolsItems[i].ColumsKeyName + "出现非实体字段名: " + string.Join(", ", dspdmp));
                                    var dmpdmp = codeInfo.codelist.Where(p => p.WhetherDisplayArea == "S" + (i + 1).ToString("D2") && p.WhetherExtendField == "Y" && p.RowStatus != (int)RowStatus.Delete && !p.ColumnName.StartsWith("xn_", StringComparison.OrdinalIgnoreCase))
                                    .Where(item => tbdmp.AsEnumerable().Any(row => string.Equals(item.ColumnName, row.Field<string>("COLUMN_NAME"), StringComparison.OrdinalIgnoreCase)))
                                    .Select(item => item.ColumnName)
                                    .ToList();
                                    if (dmpdmp.Any())
                                        throw Oops.Oh(dmpcolsItems[i].ColumsKeyName + "出现非扩展字段名: " + string.Join(", ", dmpdmp));
                                }
                            }
                        }
                    }

                    // Rows are split by RowStatus and mapped to entities. Rows with any other
                    // status are not written.
                    var newCodeGenConfigsCodes = codeInfo.codelist.Where(p => p.RowStatus == (int)RowStatus.Add).Adapt<List<SysCodeGenConfig>>();
                    var modifyCodeGenConfigsCodes = codeInfo.codelist.Where(p => p.RowStatus == (int)RowStatus.Edit).Adapt<List<SysCodeGenConfig>>();
                    var delCodeGenConfigsCodes = codeInfo.codelist.Where(p => p.RowStatus == (int)RowStatus.Delete).Adapt<List<SysCodeGenConfig>>();
                    // The header is reloaded by codeModel.Id, and the client's values are copied
                    // onto it.
                    var codeGen = await _sysCodeGenRep.DetachedEntities.Where(p => p.Id == codeInfo.codeModel.Id).FirstOrDefaultAsync();

                    //代码生成器子表Update
                    codeGen.SubItem = codeInfo.codeModel.SubItem;
                    // API goes back into TablePrefix, the inverse of the mapping in GetCodeInfo.
                    codeGen.TablePrefix = codeInfo.codeModel.API;
                    codeGen.TableName = codeInfo.codeModel.TableName;
                    codeGen.DatabaseName = codeInfo.codeModel.DatabaseName;
                    codeGen.DetailKey = codeInfo.codeModel.DetailKey;
                    codeGen.DetailTableName = codeInfo.codeModel.DetailTableName;
                    codeGen.woPlugin = codeInfo.codeModel.woPlugin;
                    codeGen.IsOpenImport = codeInfo.codeModel.IsOpenImport;
                    codeGen.IsOpenExcel = codeInfo.codeModel.IsOpenExcel;
                    codeGen.IsOpenPrint = codeInfo.codeModel.IsOpenPrint;
                    codeGen.IsOpenAdd = codeInfo.codeModel.IsOpenAdd;
                    codeGen.IsOpenAudit = codeInfo.codeModel.IsOpenAudit;
                    codeGen.IsOpenEdit = codeInfo.codeModel.IsOpenEdit;
                    codeGen.IsOpenDelete = codeInfo.codeModel.IsOpenDelete;
                    codeGen.ExtendField = codeInfo.codeModel.ExtendField;
                    // Clearing the tracker avoids a clash with a tracked copy. Only the listed
                    // columns are written, so BusName and MenuId stay as stored.
                    await _sysCodeGenRep.ChangeTrackerClear().UpdateIncludeNowAsync(codeGen, new[] {nameof(SysCodeGen.SubItem),
                     nameof(SysCodeGen.IsOpenImport),nameof(SysCodeGen.IsOpenExcel), nameof(SysCodeGen.IsOpenAdd), nameof(SysCodeGen.IsOpenAudit), nameof(SysCodeGen.IsOpenEdit), nameof(SysCodeGen.IsOpenDelete),nameof(SysCodeGen.IsOpenPrint), nameof(SysCodeGen.TablePrefix),
                     nameof(SysCodeGen.TableName),nameof(SysCodeGen.DatabaseName),nameof(SysCodeGen.DetailKey),nameof(SysCodeGen.DetailTableName),nameof(SysCodeGen.woPlugin),nameof(SysCodeGen.ExtendField)});//TenantId排除掉

                    //代码生成器列集合Update
                    var dmpsql = new List<string>();
                    foreach (var dmp in modifyCodeGenConfigsCodes)
                    {
                        // One UPDATE per edited row, with each text value quoted through Escape.
                        // The row Id is placed unquoted in the WHERE clause.
                        var sqlstr = $" UPDATE `sys_code_gen_config` SET `ColumnComment` = '{Escape(dmp.ColumnComment)}', `ColumnName` = '{Escape(dmp.ColumnName)}', `EffectType` = '{Escape(dmp.EffectType)}', `ExtendField` ='{Escape(dmp.ExtendField)}', `FkColumnName` = '{Escape(dmp.FkColumnName)}', `FkColumnNetType` = '{Escape(dmp.FkColumnNetType)}'," +
                            $"`FkEntityName` = '{Escape(dmp.FkEntityName)}', `NetType` ='{Escape(dmp.NetType)}', `DtoNetType` ='{Escape(dmp.DtoNetType)}', `DictTypeCode` ='{Escape(dmp.DictTypeCode)}',`WhetherRetract` ='{Escape(dmp.WhetherRetract)}',`QuerySort` ='{Escape(dmp.QuerySort)}', `Sort` ='{Escape(dmp.Sort)}',`QueryType` = '{Escape(dmp.QueryType)}', " +
                            $" `ColumnKey` = '{Escape(dmp.ColumnKey)}', `DataType` = '{Escape(dmp.DataType)}',`WhetherCommon` = '{Escape(dmp.WhetherCommon)}',`QueryWhether` ='{Escape(dmp.QueryWhether)}', `UpdatedTime` = now(), `UpdatedUserId` = '{CurrentUserInfo.UserId}', `UpdatedUserName` = '{Escape(CurrentUserInfo.Name)}', `WhetherAdd` = '{Escape(dmp.WhetherAdd)}'," +
                            $"`WhetherUpdate` = '{Escape(dmp.WhetherUpdate)}', `WhetherAddTable` = '{Escape(dmp.WhetherAddTable)}', `WhetherUpdateTable` = '{Escape(dmp.WhetherUpdateTable)}', `WhetherDisplayArea` = '{Escape(dmp.WhetherDisplayArea)}', `WhetherExtendField` = '{Escape(dmp.WhetherExtendField)}', `WhetherOrderBy` = '{Escape(dmp.WhetherOrderBy)}', `WhetherRequired` = '{Escape(dmp.WhetherRequired)}', `WhetherTable` ='{Escape(dmp.WhetherTable)}',`Formula` ='{Escape(dmp.Formula)}',`whetherAddIsOperation` ='{Escape(dmp.whetherAddIsOperation)}', `whetherUpdateIsOperation` ='{Escape(dmp.whetherUpdateIsOperation)}', `WhetherViewTable` = '{Escape(dmp.WhetherViewTable)}', `WhetherWidth` = '{Escape(dmp.WhetherWidth)}' where id={dmp.Id}";
                        dmpsql.Add(sqlstr);
                    }
                    // Each statement is rewritten by SaaSHelper.FixSql for the provider and run in
                    // turn. Updates run first, then inserts, then deletes.
                    foreach (var dmp in dmpsql)
                        _sysCodeGenConfigRep.SqlNonQuery(SaaSHelper.FixSql(dbProviderType, dmp));//批量
                    newCodeGenConfigsCodes.ForEach(t =>
                    {
                        // New rows get ids from the Yitter generator and are attached to the
                        // header being saved.
                        t.Id = Yitter.IdGenerator.YitIdHelper.NextId();
                        t.CodeGenId = codeInfo.codeModel.Id;
                    });
                    // The cache for this tenant and MId is cleared after the updates and before
                    // the inserts and deletes, so the next GenerateCodeInfo call reloads from the
                    // tables.
                    RedisClientHelper.ClearRedis(CurrentUserInfo.TenantId.ToString() + "_" + codeInfo.MId.ToString(), rediskey);
                    dmpsql = new List<string>();
                    //批量插入
                    foreach (var dmp in newCodeGenConfigsCodes)
                    {
                        // Inserts set IsDeleted to 0, TenantId and the update fields to null, and
                        // an empty ExtendField to "{}".
                        var sqlstr = $" INSERT INTO `sys_code_gen_config` (`Id`, `CodeGenId`, `ColumnName`, `ColumnComment`, `NetType`, `DtoNetType`, `EffectType`, `FkEntityName`, `FkColumnName`, `FkColumnNetType`, `DictTypeCode`, `WhetherRetract`, `WhetherRequired`, `QueryWhether`, `QueryType`, `QuerySort`, `WhetherTable`, `WhetherOrderBy`, `ColumnKey`, `DataType`, `WhetherCommon`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`, `Sort`, `WhetherAdd`, `WhetherUpdate`, `WhetherWidth`, `WhetherAddTable`, `WhetherUpdateTable`, `WhetherViewTable`, `whetherAddIsOperation`, `whetherUpdateIsOperation`, `WhetherExtendField`, `WhetherDisplayArea`, `ExtendField`, `Formula`, `TenantId`) VALUES ({dmp.Id}, {dmp.CodeGenId}, '{Escape(dmp.ColumnName)}', '{Escape(dmp.ColumnComment)}', '{Escape(dmp.NetType)}', '{Escape(dmp.DtoNetType)}', '{Escape(dmp.EffectType)}', '{Escape(dmp.FkEntityName)}', '{Escape(dmp.FkColumnName)}', '{Escape(dmp.FkColumnNetType)}', '{Escape(dmp.DictTypeCode)}', '{Escape(dmp.WhetherRetract)}', '{Escape(dmp.WhetherRequired)}', '{Escape(dmp.QueryWhether)}', '{Escape(dmp.QueryType)}', '{Escape(dmp.QuerySort)}', '{Escape(dmp.WhetherTable)}', '{Escape(dmp.WhetherOrderBy)}', '{Escape(dmp.ColumnKey)}', '{Escape(dmp.DataType)}', '{Escape(dmp.WhetherCommon)}', now(), null, '{CurrentUserInfo.UserId}', '{Escape(CurrentUserInfo.Name)}', null, null, 0, '{Escape(dmp.Sort)}', '{Escape(dmp.WhetherAdd)}', '{Escape(dmp.WhetherUpdate)}', '{Escape(dmp.WhetherWidth)}', '{Escape(dmp.WhetherAddTable)}', '{Escape(dmp.WhetherUpdateTable)}', '{Escape(dmp.WhetherViewTable)}', '{Escape(dmp.whetherAddIsOperation)}', '{Escape(dmp.whetherUpdateIsOperation)}', '{Escape(dmp.WhetherExtendField)}', '{Escape(dmp.WhetherDisplayArea)}', '{Escape(string.IsNullOrEmpty(dmp.ExtendField) ? "{}" : dmp.ExtendField)}', '{Escape(dmp.Formula)}',null)";
                        dmpsql.Add(sqlstr);
                    }
                    foreach (var dmp in dmpsql)
                        _sysCodeGenConfigRep.SqlNonQuery(SaaSHelper.FixSql(dbProviderType, dmp));

                    //批量删除
                    dmpsql = new List<string>();
                    foreach (var dmp in delCodeGenConfigsCodes)
                    {
                        // Deleted rows are removed outright by Id.
                        var sqlstr = $"delete from `sys_code_gen_config` where `Id`={dmp.Id}";
                        dmpsql.Add(sqlstr);
                    }
                    foreach (var dmp in dmpsql)
                        _sysCodeGenConfigRep.SqlNonQuery(SaaSHelper.FixSql(dbProviderType, dmp));

                }
            }
        }

        /// <summary>
        /// NonAction. Returns a DataTable whose COLUMN_NAME column lists the columns of table tb.
        /// The db value picks the custom, SaaS or default repository that runs the query.
        /// </summary>
        [NonAction]
        public async Task<DataTable> GetColumnName(string db, string tb)
        {
            string dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";//数据库类型
            // The custom locator gets no schema filter, so same-named tables in any schema the
            // query can see contribute columns.
            var icus = db == "CustomDbContextLocator";//关键字
            var tbwhere = "";//关联数据库名仍不可行,每个表ddl独立查询更合理
            if (!icus)
            {//自定义数据库服务使用动态切换数据库方式,暂时不验证
                // The current tenant is found by filtering the tenant service's Page result on the
                // tenant id.
                var curtenant = _sysTenantService.Page().Where(p => p.Id == CurrentUserInfo.TenantId).FirstOrDefault();
                // Tables that start with sys_ and basic_storage (compared in lower case) live in
                // the master database. Other tables live in the public database for Public
                // tenants, and otherwise in SaaSPrefix plus the tenant ShortCode.
                // For example, prefix "saas_" and short code "t01" give the schema saas_t01.
                // curtenant must be found, or reading TenantType throws.
                var dbName = (tb.StartsWith("sys_") || tb.ToLower() == "basic_storage") ? (App.Configuration["DbSet:MasterDb"])
                    : (curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode);
                // The schema filter is placed before the TABLE_NAME condition in the query below.
                tbwhere = " `TABLE_SCHEMA`='" + dbName + "' AND ";
            }

            var sql = $"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS  WHERE  {tbwhere}   TABLE_NAME = '{EscapeSqlText(dbProviderType, tb)}';";
            // Oracle reads ALL_TAB_COLUMNS with the name upper-cased and no schema filter. Update
            // skips its checks for Oracle, so this branch serves other callers.
            if (dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase)) sql = "SELECT COLUMN_NAME FROM ALL_TAB_COLUMNS WHERE   TABLE_NAME = '" + EscapeSqlText(dbProviderType, tb.ToUpper()) + "'";
            DataTable tbx = icus ? await Furion.DatabaseAccessor.Db.GetSqlRepository<Norlavo.SYS.Core.CustomDbContextLocator>().SqlQueryAsync(sql)
                : (db == "SaasDbContextLocator" ? await Furion.DatabaseAccessor.Db.GetSqlRepository<SaasDbContextLocator>().SqlQueryAsync(sql) :
                await Furion.DatabaseAccessor.Db.GetSqlRepository().SqlQueryAsync(sql));
            return tbx;
        }

        /// <summary>
        /// 代码生成器详情
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpGet("sysCodeGenerateConfig/detail")]
        public async Task<SysCodeGenConfig> Detail([FromQuery] CodeGenConfig input)
        {
            // Returns null when no row has the given Id.
            return await _sysCodeGenConfigRep.FirstOrDefaultAsync(u => u.Id == input.Id);
        }

        /// <summary>
        /// 更新代码生成器列定义
        /// </summary>
        /// <param name="tableColumnOuputList">表字段列集合</param>
        /// <param name="codeGenerate">代码生成器基础信息</param>
        /// <returns></returns>
        [NonAction]
        public async Task DelAndAddList(List<TableColumnOuput> tableColumnOuputList, SysCodeGen codeGenerate)
        {
            // A null list leaves the stored rows alone. An empty list deletes every row of the
            // generator and inserts none.
            if (tableColumnOuputList is null) return;
            List<SysCodeGenConfig> configList = new List<SysCodeGenConfig>();
            List<Furion.Extras.Norlavo.SYS.Entity.SysLowCodeDataBase> list_LowCode = new();
            // Low-code rows are loaded only when the generator has a positive LowCodeId and at
            // least one matching row exists.
            if (codeGenerate != null && codeGenerate.LowCodeId > 0 && _sysLowCodeRep.Where(x => x.SysLowCodeId == codeGenerate.LowCodeId).Any())
                list_LowCode = _sysLowCodeRep.Where(x => x.SysLowCodeId == codeGenerate.LowCodeId).ToList();

            foreach (var tableColumn in tableColumnOuputList)
            {
                SysCodeGenConfig codeGenConfig = new SysCodeGenConfig();
                var YesOrNo = YesOrNot.Y.ToString();
                // Key columns and common columns are turned off for query, add, table display and
                // ordering. All other columns are turned on by default. A key column is one whose
                // ColumnKey is "PRI".
                if (tableColumn.ColumnKey == "PRI") YesOrNo = YesOrNot.N.ToString();
                if (CodeGenUtil.IsCommonColumn(tableColumn.ColumnName))
                {
                    codeGenConfig.WhetherCommon = YesOrNot.Y.ToString();
                    YesOrNo = YesOrNot.N.ToString();
                }
                else { codeGenConfig.WhetherCommon = YesOrNot.N.ToString(); }
                // codeGenerate must be non-null. The guard above only skips the low-code lookup,
                // while this line reads its Id.
                codeGenConfig.CodeGenId = codeGenerate.Id;
                codeGenConfig.ColumnName = tableColumn.ColumnName;
                codeGenConfig.ColumnComment = tableColumn.ColumnComment;
                codeGenConfig.NetType = CodeGenUtil.ConvertDataType(tableColumn.DataType);
                // DtoNetType comes from the low-code row whose FieldName exactly matches the
                // column name. Without one it falls back to NetType.
                codeGenConfig.DtoNetType = list_LowCode.Where(x => x.FieldName == tableColumn.ColumnName).Select(x => x.DtoTypeName).FirstOrDefault();
                if (string.IsNullOrEmpty(codeGenConfig.DtoNetType))
                    codeGenConfig.DtoNetType = codeGenConfig.NetType;
                codeGenConfig.WhetherRetract = YesOrNot.N.ToString();
                codeGenConfig.WhetherRequired = YesOrNot.N.ToString();
                codeGenConfig.QueryWhether = YesOrNo;
                codeGenConfig.WhetherAdd = YesOrNo;
                codeGenConfig.WhetherTable = YesOrNo;
                codeGenConfig.WhetherOrderBy = YesOrNo;
                // This stays an empty string rather than "N". Update's schema checks look only for
                // "N" or "Y", so a row still holding this value passes both.
                codeGenConfig.WhetherExtendField = string.Empty;
                // Every rebuilt row starts in area M01, which Update checks against the main
                // table.
                codeGenConfig.WhetherDisplayArea = "M01";
                codeGenConfig.ColumnKey = tableColumn.ColumnKey;
                codeGenConfig.DataType = tableColumn.DataType;
                codeGenConfig.EffectType = CodeGenUtil.DataTypeToEff(codeGenConfig.NetType);
                // Update later rewrites "==" to "0".
                codeGenConfig.QueryType = "==";
                configList.Add(codeGenConfig);
            }

            //先全删除，再重新插入
            _sysCodeGenConfigRep.Context.DeleteRange<SysCodeGenConfig>(x => x.CodeGenId == codeGenerate.Id);
            // All rebuilt rows carry codeGenerate.Id and are inserted after the range delete is
            // issued.
            await _sysCodeGenConfigRep.InsertAsync(configList);
        }

        /// <summary>
        /// 增加代码生成器列定义
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [NonAction]
        public async Task Add(CodeGenConfig input)
        {
            // Maps the DTO to an entity and inserts it. No cache entry is cleared here.
            var codeGenConfig = input.Adapt<SysCodeGenConfig>();
            await codeGenConfig.InsertAsync();
        }

        /// <summary>
        /// 删除代码生成器列定义
        /// </summary>
        /// <param name="codeGenId"></param>
        /// <returns></returns>
        [NonAction]
        public async Task Delete(long codeGenId)
        {
            // Loads every row of the generator and deletes them. With no rows, an empty list is
            // deleted.
            var codeGenConfigList = await _sysCodeGenConfigRep.Where(u => u.CodeGenId == codeGenId).ToListAsync();
            await _sysCodeGenConfigRep.DeleteAsync(codeGenConfigList);
        }

        /// <summary>
        /// Turns a value into text for a single-quoted SQL literal. Null becomes "". For MySQL,
        /// backslashes are doubled first, then single quotes are doubled, so O'B\x becomes O''B\\x.
        /// Numbers become their text, for example Sort 3 becomes "3".
        /// </summary>
        private static string EscapeSqlText(string dbProviderType, object value)
        {
            var text = value?.ToString() ?? string.Empty;
            if (dbProviderType.Equals("MySql", StringComparison.OrdinalIgnoreCase))
                text = text.Replace("\\", "\\\\");
            return text.Replace("'", "''");
        }
    }
}
