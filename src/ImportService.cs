/*
 * Builds Excel import templates from the code-generation page config of a menu, imports an
 * uploaded workbook into that page's master table and optional detail table, and turns a workbook
 * into detail rows for a preview. Every endpoint starts from _codegen, which returns the page
 * model (codeModel) and its column configs (codeList). Both import paths load all dictionary types
 * and data once, then walk each Excel row against each column config, resolving serial numbers,
 * dates, booleans, popup lookups and dictionary values into per-row dictionaries. ImportData
 * collects every validation error first, checks unique keys against the database, runs optional
 * plugin hooks, and then executes raw INSERT text, one statement at a time on Oracle and as one
 * batch elsewhere. String values are passed through EscapeSqlLiteral before they are spliced into
 * SQL text.
 */
using Furion;
using Furion.DatabaseAccessor;
using Furion.DatabaseAccessor.Extensions;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MiniExcelLibs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;
using Norlavo.SYS.Core.Enum;
using Norlavo.SYS.Core.Util;
using Norlavo.SYS.WMS.Application.SaaS;
using Norlavo.SYS.Application.Service.System.SysCodeRule;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Application
{

    /// <summary>
    /// 基础数据Service接口处理
    /// </summary>
    [ApiDescriptionSettings("SaaS", Name = "导入接口", Order = 100)]
    [Route("api/Import")]
    public class ImportService : IImportService, IDynamicApiController, ITransient
    {
        /// <summary>
        /// Supplies the page model and column list for a menu id, both for the imported page and
        /// for each popup page a column points at.
        /// </summary>
        private readonly ICodeGenConfigService _codegen;


        private readonly IRepository<SysMenu> _sys_MenuRep;
        /// <summary>
        /// Dictionary types and dictionary data are read in full once per request and then searched
        /// in memory for each enum or select cell.
        /// </summary>
        private readonly IRepository<SysDictType> _sys_Dict_TypeRep;
        private readonly IRepository<SysDictData> _sys_Dict_DataRep;
        /// <summary>
        /// Used only to look up the name of the current user's warehouse (CkId), which is written
        /// into BasicStorage columns.
        /// </summary>
        private readonly IRepository<BasicStorage> _basicStorageRep;

        /// <summary>
        /// Produces serial numbers for "lsh" columns whose extend config sets NEWLSH.
        /// </summary>
        private readonly ISysCodeRuleMainService CodeRuleMainService;
        /// <summary>
        /// Produces serial numbers for "lsh" columns without NEWLSH, keyed by LSH or by
        /// TableName_ColumnName.
        /// </summary>
        private readonly ISysAssNumService _sysAssNumService;

        /// <summary>
        /// Its Page() list is searched for the current tenant, which decides the database name of
        /// SaaS tables.
        /// </summary>
        private readonly ISysTenantService _sysTenantService;
        /// <summary>
        /// Source of the current user's organisation name for the sysOrgName extend value.
        /// </summary>
        private readonly IRepository<SysOrg> _sysorg;

        /// <summary>
        /// Handed to the BeforeImport and AfterImport plugin hooks; it is not used directly here.
        /// </summary>
        private readonly IRepository<BasicTable, SaasDbContextLocator> _basicTableRep;

        /// <summary>
        /// 转义 extendField JSON 字符串以适应 SQL VALUES 中的单引号，防止 SQL 语法错误。
        /// </summary>
        private static string EscapeExtendFieldJsonForSql(string dbProviderType, string json)
        {
            // As any string literal of the provider: on MySql a'b\c becomes a''b\\c, elsewhere
            // a''b\c.
            return EscapeSqlLiteral(dbProviderType, json);
        }

        /// <summary>
        /// 按数据库类型转义 SQL 字符串常量中的特殊字符。
        /// </summary>
        private static string EscapeSqlLiteral(string dbProviderType, string value)
        {
            // A null or empty value comes back unchanged, so a null cell stays null and the
            // caller's ?.Trim() yields null.
            if (string.IsNullOrEmpty(value))
                return value;
            // The provider name is compared ignoring case, so "mysql" also doubles backslashes;
            // every other provider keeps them as they are.
            if (string.Equals(dbProviderType, "MySql", StringComparison.OrdinalIgnoreCase))
                value = value.Replace("\\", "\\\\");
            // Quotes are doubled for every provider, so O'Brien becomes O''Brien and stays inside
            // the surrounding '...' literal.
            return value.Replace("'", "''");
        }

        public ImportService(ICodeGenConfigService codegen
            , ISysAssNumService sysAssNumService
            , ISysTenantService sysTenantService
            , ISysCodeRuleMainService codeRuleMainService
            , IRepository<SysMenu> sys_MenuRep
            , IRepository<BasicStorage> basicStorageRep
            , IRepository<SysDictType> sys_Dict_TypeRep
            , IRepository<SysDictData> sys_Dict_DataRep
            , IRepository<SysOrg> sysorg
            , IRepository<BasicTable, SaasDbContextLocator> basicTableRep)
        {
            // The constructor only stores the injected services; the class is registered as
            // transient, so each request gets new instances.
            _sys_MenuRep = sys_MenuRep;
            _basicStorageRep = basicStorageRep;
            _sysAssNumService = sysAssNumService;
            _sysTenantService = sysTenantService;
            CodeRuleMainService = codeRuleMainService;
            _sys_Dict_TypeRep = sys_Dict_TypeRep;
            _sys_Dict_DataRep = sys_Dict_DataRep;
            _codegen = codegen;
            _sysorg = sysorg;
            _basicTableRep = basicTableRep;
        }



        /// <summary>
        /// 获取导入模板
        /// </summary>
        /// <returns></returns>
        [HttpGet("getImportTemplate/{menuId}")]
        public async Task<object> GetImportTemplate(long menuId)
        {
            // The main template requires the page to have import switched on and includes columns
            // from every display area.
            return await GetTemplate(menuId, false);
        }

        /// <summary>
        /// 获取明细导入模板
        /// </summary>
        /// <returns></returns>
        [HttpGet("getDetailImportTemplate/{menuId}")]
        public async Task<object> GetDetailImportTemplate(long menuId)
        {
            // The detail template skips the IsOpenImport check and keeps only detail-area (S01)
            // columns.
            return await GetTemplate(menuId, true);
        }

        /// <summary>
        /// 获取导入模板
        /// </summary>
        /// <returns></returns>
        private async Task<object> GetTemplate(long menuId, bool mingxi = false)
        {
            // Only codeModel is checked for null below; the returned config itself is used without
            // a check.
            SysCodeInfo config = _codegen.GenerateCodeInfo(menuId);
            SysCodeGen sysCodeGenInfo = config.codeModel;
            if (sysCodeGenInfo == null)
                throw Oops.Oh("未找到页面配置信息");

            bool notenant = false;
            if (!string.IsNullOrEmpty(config.codeModel.ExtendField))
            {
                Dictionary<string, dynamic> expendx = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(config.codeModel.ExtendField);
                notenant = expendx.vGet<bool>("notenant", false);
            }
            // The open-import switch is enforced only for the main template; mingxi = true goes
            // straight on.
            if (!mingxi && !sysCodeGenInfo.IsOpenImport)
                throw Oops.Oh("未开启导入功能");
            List<SysCodeGenConfig> sysCodeGenConfigInfos = config.codeList;
            if (sysCodeGenConfigInfos == null || sysCodeGenConfigInfos.Count <= 0)
                throw Oops.Oh("未找到字段配置信息");
            // In detail mode the column list is cut to S01 columns before the header is built.
            if (mingxi)
                sysCodeGenConfigInfos = sysCodeGenConfigInfos.Where(p => p.WhetherDisplayArea == WhetherDisplayArea.S01.ToString()).ToList();
            DataTable table = new DataTable();
            foreach (var item in sysCodeGenConfigInfos)
            {
                // Only columns shown in the page table become template columns.
                if (item.WhetherAddTable != YesOrNot.Y.ToString()) continue;
                // Operation columns are dropped, except popup columns (tc, stc), which stay so the
                // user can type the lookup key that ImportData resolves.
                if (item.whetherAddIsOperation == YesOrNot.Y.ToString() && item.EffectType != "tc" && item.EffectType != "stc") continue; //过滤掉操作列
                // NetType is matched in lower case; the literal "datatime" maps to DateTime and
                // any other text, including an unknown type, falls back to string.
                Type type = item.NetType.ToLower() switch
                {
                    "long" => typeof(long),
                    "string" => typeof(string),
                    "bool" => typeof(bool),
                    "decimal" => typeof(decimal),
                    "datatime" => typeof(DateTime),
                    _ => typeof(string),
                };
                // The header text is ColumnComment, the same text ImportData and LoadData use as
                // the key of each row; two columns with the same comment make DataTable throw
                // DuplicateNameException.
                table.Columns.Add(item.ColumnComment, type);//添加列表头名称
            }
            // With no qualifying columns the table is empty and the sheet still gets written,
            // holding no header cells.
            using var stream = new MemoryStream();
            MiniExcel.SaveAs(stream, table, printHeader: true);

            // The download name is BusName plus a fixed suffix, with no file extension appended.
            return await Task.FromResult(new FileContentResult(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
            {
                FileDownloadName = sysCodeGenInfo.BusName + "导入模板"
            });
        }

        /// <summary>
        /// 执行导入
        /// </summary>
        /// <returns></returns>
        [HttpPost("importData")]
        public async Task<int> ImportData([FromForm] ImportInput param)
        {
            // One id per import call; it is written into UpdatedUserId of every master and detail
            // row inserted below and passed to AfterImport, so the hook can find this batch.
            long importkey = YitIdHelper.NextId();
            SysCodeInfo configx = _codegen.GenerateCodeInfo(param.MenuId);
            // The provider name, defaulting to MySql, drives escaping, FixTableName, FixSql and
            // the choice between per-statement and batch execution.
            string _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            if (configx == null || configx.codeModel == null || configx.codeList == null)
                throw Oops.Oh("未找到页面配置信息");

            SysCodeGen sysCodeGenInfo = configx.codeModel;
            List<SysCodeGenConfig> sysCodeGenConfigInfos = configx.codeList;
            if (!sysCodeGenInfo.IsOpenImport)
                throw Oops.Oh("未开启导入功能");
            bool notenant = false;
            // The unique key defaults to the column "code" and is replaced by the first
            // master-area, non-extend column whose ExtendField JSON has unique equal to 1.
            string uniquekey = "code"; //唯一键

            if (!string.IsNullOrEmpty(configx.codeModel.ExtendField))
            {
                Dictionary<string, dynamic> expendx = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(configx.codeModel.ExtendField);
                notenant = expendx.vGet<bool>("notenant", false);
            }

            //读取唯一键
            foreach (var fd in configx.codeList)
            {
                // Only master (M01) columns that are not extend fields and that have an
                // ExtendField JSON can define the unique key; the loop stops at the first match.
                if (fd.WhetherDisplayArea == "M01" && fd.WhetherExtendField == "N" && !string.IsNullOrEmpty(fd.ExtendField))
                {
                    Dictionary<string, dynamic> expendx = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(fd.ExtendField);
                    if (expendx.vGet("unique", 0) == 1)
                    {
                        uniquekey = fd.ColumnName;
                        break;
                    }
                }
            }
            //获取字典
            List<SysDictType> dictTypeAll = await _sys_Dict_TypeRep.DetachedEntities.ToListAsync();
            List<SysDictData> dictDataAll = await _sys_Dict_DataRep.DetachedEntities.ToListAsync();
            if (dictTypeAll == null || dictDataAll == null)
                throw Oops.Oh("字典读取失败");

            // Null when the current warehouse id matches no record; that null is later stored as
            // the basicStorageName extend value.
            string CkName = _basicStorageRep.DetachedEntities.FirstOrDefault(p => p.Id == CurrentUserInfo.CkId)?.Name;

            var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);
            // SaaS tables go to the public database for Public tenants and otherwise to the
            // configured prefix plus the tenant's ShortCode, e.g. prefix saas_ with ShortCode t01
            // gives saas_t01; every other page uses MasterDb.
            string dbName = sysCodeGenInfo.DatabaseName == "SaasDbContextLocator" ? (curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode) : App.Configuration["DbSet:MasterDb"];

            var db = Db.GetSqlRepository();
            // Pages on CustomDbContextLocator get an empty database name for FixTableName, and
            // their statements run on the custom locator's repository further down.
            var icus = sysCodeGenInfo.DatabaseName == "CustomDbContextLocator";
            if (icus)
                dbName = "";
            //使用 MiniExcel 读取 excel 文件
            var fileData = MiniExcel.Query(param.FileData.OpenReadStream(), useHeaderRow: true).Cast<IDictionary<string, object>>();
            if (fileData == null)
                throw Oops.Oh("Excel读取失败");
            // One entry per distinct set of master values: the master INSERT plus the detail
            // INSERTs of every row that shares those values.
            List<InsertSqlDto> insertSqls = new List<InsertSqlDto>();
            //[3] 准备进行各种验证了
            List<string> lstError = new List<string>();
            // Every unique-key value accepted from the file; used to catch repeats within the file
            // and, after the loop, values already in the database.
            List<string> lstKey = new List<string>();//存放唯一列
            // Data rows are counted from 1, so "row 1" in a message is the first row under the
            // header.
            var hh = 0;
            //一行一行读取数据，然后进行验证
            foreach (var item in fileData)
            {
                hh++;
                //主表的值
                Dictionary<string, dynamic> mastscFieIdDatas = new Dictionary<string, dynamic>();//主表列
                Dictionary<string, dynamic> mastscDxtendFieldData = new Dictionary<string, dynamic>();//主表扩展列
                //明细的值
                Dictionary<string, dynamic> detailFieIdDatas = new Dictionary<string, dynamic>();
                //明细扩展字段
                Dictionary<string, dynamic> detailDxtendFieldData = new Dictionary<string, dynamic>();

                //遍历配置值
                foreach (SysCodeGenConfig config in sysCodeGenConfigInfos.FindAll(a => a.WhetherAddTable == YesOrNot.Y.ToString()))
                {
                    bool isExtend = config.WhetherExtendField == YesOrNot.Y.ToString();

                    //如果主表列已定义，那么跳过
                    if (config.WhetherDisplayArea == WhetherDisplayArea.M01.ToString())
                    {
                        // Skipping a column that already holds a value keeps the Excel cell from
                        // overwriting a write-back and avoids Dictionary.Add throwing on the
                        // duplicate key.
                        if (mastscFieIdDatas.ContainsKey(config.ColumnName) || mastscDxtendFieldData.ContainsKey(config.ColumnName))
                        {
                            continue;
                        }
                    }
                    //如果明细表列已定义，那么跳过
                    else
                    {
                        if (detailFieIdDatas.ContainsKey(config.ColumnName) || detailDxtendFieldData.ContainsKey(config.ColumnName))
                        {
                            continue;
                        }
                    }

                    //获取列值
                    string itemValue = ""; //excel每列的值
                    object objValue;
                    //excel数据中获取数据
                    item.TryGetValue(config.ColumnComment, out objValue);//查看第一行是否存在指定内容的列
                                                                         //是否必填
                    if (config.WhetherRequired == YesOrNot.Y.ToString() && (objValue == null || objValue.ToString().Replace("\r", "").Replace("\n", "").Replace("\t", "").Trim() == ""))
                    {
                        lstError.Add($"第{hh}行，{config.ColumnComment}为必填项，不可为空");
                    }
                    else
                    {
                        // Empty cells are skipped except for serial ("lsh") columns, which go on
                        // with an empty value so that a number is generated for them.
                        if (config.EffectType != "lsh" && (objValue == null || objValue.ToString().Replace("\r", "").Replace("\n", "").Replace("\t", "").Trim() == ""))
                            continue;
                        if (objValue != null)
                            itemValue = (isExtend ? objValue?.ToString() : EscapeSqlLiteral(_dbProviderType, objValue?.ToString()))?.Trim();//按当前数据库类型转义sql字符串中的特殊字符；扩展列写入JSON时再转义
                        //获取扩展属性
                        Dictionary<string, dynamic> extend = config.ExtendField.vToJson();
                        switch (config.EffectType)
                        {
                            case "lsh": //流水号处理
                                // A serial number typed in the sheet is kept; only an empty cell
                                // gets a generated one.
                                if (itemValue != "") break;
                                string newlsh = extend.vGet("NEWLSH");
                                // A non-empty NEWLSH names a code rule for CodeRuleMainService;
                                // otherwise the LSH key is used, or TableName_ColumnName when LSH
                                // is empty, e.g. basic_goods_code.
                                if (newlsh != "")
                                {
                                    string newcode = await CodeRuleMainService.GenerateCodeAsync(newlsh);
                                    itemValue = newcode;
                                }
                                else
                                {
                                    string codekey = extend.vGet("LSH"); //编码key
                                    if (codekey == "") codekey = sysCodeGenInfo.TableName + "_" + config.ColumnName; //默认配置                                    
                                    string newnumber = await _sysAssNumService.GetCodedInfo(codekey, "");
                                    itemValue = newnumber;
                                }
                                break;
                            case "date":
                                // Parsed with the current culture and normalised to yyyy-MM-dd
                                // HH:mm:ss; text that cannot be parsed throws FormatException and
                                // ends the whole import instead of adding a row error.
                                itemValue = DateTime.Parse(itemValue).ToString("yyyy-MM-dd HH:mm:ss");
                                break;
                            case "boolean": //默认处理

                                // "true" in any case, "1" and "是" mean true and anything else
                                // means false; the result is the bit literal text b'1' or b'0'.
                                if (itemValue.ToLower() == "true" || itemValue == "1" || itemValue == "是")
                                {
                                    itemValue = "b'1'";
                                }
                                else
                                {
                                    itemValue = "b'0'";// zhi 1 为 true 0 为 false
                                }
                                break;

                            //常规弹窗处理
                            case "tc":
                            case "stc":
                                //检查配置文档
                                if (string.IsNullOrEmpty(config.ExtendField))
                                {
                                    lstError.Add($"第{hh}行，{config.ColumnComment}字段未配置绑定关系");
                                    continue;
                                }
                                // ChooseId names the popup page; each WriteBack pair maps a popup
                                // column (From) to a column of this page (To).
                                PopupDTO popupDTO = JsonConvert.DeserializeObject<PopupDTO>(config.ExtendField);
                                SysCodeInfo popupConfig = _codegen.GenerateCodeInfo(popupDTO.ChooseId);
                                if (popupConfig == null || popupConfig.codeModel == null || popupConfig.codeList == null)
                                {
                                    lstError.Add($"第{hh}行，{config.ColumnComment}字段配置的弹窗不存在");
                                    continue;
                                }

                                // A popup page whose extend JSON sets notenant is queried without
                                // the tenant filter.
                                bool popup_notenant = false;
                                if (!string.IsNullOrEmpty(popupConfig.codeModel.ExtendField))
                                {
                                    Dictionary<string, dynamic> expendx = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(popupConfig.codeModel.ExtendField);
                                    popup_notenant = expendx.vGet<bool>("notenant", false);
                                }

                                // The pair whose To is this column supplies the popup column that
                                // is compared with the cell value.
                                PopupWriteBackDTO whereColumnName = popupDTO.WriteBack.Find(a => a.To.ToLower().Equals(config.ColumnName.ToLower()));
                                //先查询数据是否存在
                                string queryDBName = popupConfig.codeModel.DatabaseName == "SaasDbContextLocator" ? (curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode) : App.Configuration["DbSet:MasterDb"];
                                // Plain values were escaped when read and extend values are
                                // escaped here, so each is escaped once; a cell A'1 gives WHERE
                                // <From> = 'A''1'. The select list holds every From column.
                                string sql = $"select {string.Join(',', popupDTO.WriteBack.Select(a => a.From))} FROM {_dbProviderType.FixTableName(queryDBName, popupConfig.codeModel.TableName)} WHERE {whereColumnName.From} = '{(isExtend ? EscapeSqlLiteral(_dbProviderType, itemValue) : itemValue)}' ";
                                if (!popup_notenant)
                                    sql += " and TenantId=" + CurrentUserInfo.TenantId;
                                sql = _dbProviderType.FixSql(sql);
                                var query = await sql.SqlQueryAsync();
                                // Only the first matching record is used; further matches are
                                // ignored.
                                if (query.Rows.Count > 0)
                                {
                                    foreach (var writeBackItem in popupDTO.WriteBack)
                                    {
                                        // Targets are searched in the same display area (master or
                                        // detail) as the popup column; one not found there is skipped.
                                        SysCodeGenConfig toColumn = sysCodeGenConfigInfos.Find(a => a.ColumnName.ToLower() == writeBackItem.To.ToLower() && a.WhetherDisplayArea == config.WhetherDisplayArea);
                                        if (toColumn == null) continue;
                                        SysCodeGenConfig fromColumn = popupConfig.codeList.Find(a => a.ColumnName.ToLower() == writeBackItem.From.ToLower());
                                        object writeBackValue = "";
                                        // Values of extend source columns are read from the
                                        // record's ExtendField JSON by the From name; plain ones
                                        // come from the selected column, and a missing value stays
                                        // empty text.
                                        if (fromColumn != null && fromColumn.WhetherExtendField == "Y")
                                        {
                                            if (query.Rows[0]["ExtendField"] != null && query.Rows[0]["ExtendField"].ToString() != "")
                                            {
                                                Dictionary<string, dynamic> fieldextend = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(query.Rows[0]["ExtendField"].ToString());
                                                if (fieldextend.ContainsKey(writeBackItem.From))
                                                    writeBackValue = fieldextend[writeBackItem.From];
                                            }
                                        }
                                        else
                                        {
                                            if (query.Columns.Contains(writeBackItem.From))
                                                writeBackValue = query.Rows[0][writeBackItem.From];
                                        }
                                        // Targets are added with Dictionary.Add, which throws
                                        // ArgumentException if this row already holds that column.
                                        // Plain targets are escaped for SQL; extend targets stay
                                        // raw because the JSON is escaped as a whole later.
                                        if (toColumn.WhetherDisplayArea == WhetherDisplayArea.M01.ToString())
                                        {
                                            if (toColumn.WhetherExtendField == YesOrNot.Y.ToString())
                                                mastscDxtendFieldData.Add(toColumn.ColumnName, writeBackValue.ToString());
                                            else
                                                mastscFieIdDatas.Add(toColumn.ColumnName, EscapeSqlLiteral(_dbProviderType, writeBackValue.ToString()));
                                        }
                                        else
                                        {
                                            if (toColumn.WhetherExtendField == YesOrNot.Y.ToString())
                                                detailDxtendFieldData.Add(toColumn.ColumnName, writeBackValue.ToString());
                                            else
                                                detailFieIdDatas.Add(toColumn.ColumnName, EscapeSqlLiteral(_dbProviderType, writeBackValue.ToString()));
                                        }
                                    }
                                }
                                else
                                {
                                    // A key that matches nothing records an error and moves on to
                                    // the next column of the same row.
                                    lstError.Add($"第{hh}行，{config.ColumnComment}的值：{itemValue}未获取到对应信息，请检查数据是否存在");
                                    continue;
                                }
                                // The typed key is cleared so it is not stored a second time
                                // below; the column gets its value from the write-back pair whose
                                // To is this column.
                                itemValue = "";
                                break;
                            case "enum":
                            case "select":
                                // The dictionary type comes from the column's DictTypeCode; a
                                // missing type is reported for every row that reaches this column.
                                SysDictType dictType = dictTypeAll.Find(a => a.Code == config.DictTypeCode);
                                if (dictType == null)
                                {
                                    lstError.Add($"第{hh}行，{config.ColumnComment}字段填写的值为：{itemValue}，未找到对应的类型");
                                    continue;
                                }
                                // The cell is matched against the dictionary Value (the displayed
                                // text) and replaced by its Code, e.g. Value "Enabled" with Code
                                // "1" stores "1".
                                SysDictData dictData = dictDataAll.Find(a => a.TypeId == dictType.Id && a.Value == itemValue.ToString());
                                if (dictData == null)
                                {
                                    lstError.Add($"第{hh}行，{config.ColumnComment}字段填写的值为：{itemValue}，未找到对应的信息");
                                    continue;
                                }
                                itemValue = isExtend ? dictData.Code : EscapeSqlLiteral(_dbProviderType, dictData.Code);
                                //检查是否有名称字段，如果有名称字段直接给名称字段赋值
                                SysCodeGenConfig kzfield = sysCodeGenConfigInfos.FirstOrDefault(a => a.WhetherExtendField == YesOrNot.Y.ToString() && a.ColumnName == (config.ColumnName + "_Name"));
                                if (kzfield == null)
                                    break;
                                if (kzfield.WhetherDisplayArea == WhetherDisplayArea.M01.ToString())
                                {
                                    if (kzfield.WhetherExtendField == "Y")
                                        mastscDxtendFieldData.Add(kzfield.ColumnName, dictData.Value);
                                    else
                                        mastscFieIdDatas.Add(kzfield.ColumnName, EscapeSqlLiteral(_dbProviderType, dictData.Value));
                                }
                                else
                                {
                                    if (kzfield.WhetherExtendField == "Y")
                                        detailDxtendFieldData.Add(kzfield.ColumnName, dictData.Value);
                                    else
                                        detailFieIdDatas.Add(kzfield.ColumnName, EscapeSqlLiteral(_dbProviderType, dictData.Value));
                                }
                                break;
                            default:
                                break;
                        }

                        // Cleared popup keys and empty values stop here and store nothing.
                        if (itemValue == "") continue;
                        // The column name is compared ignoring case and the value exactly; a
                        // repeat records an error and the first occurrence stays in lstKey.
                        if (config.ColumnName.ToLower() == uniquekey.ToLower())
                        {
                            if (lstKey.Contains(itemValue))
                            {
                                lstError.Add($"第{hh}行，{config.ColumnComment}已重复");
                                continue;
                            }
                            else
                            {
                                lstKey.Add(itemValue);
                            }
                        }
                        if (config.WhetherDisplayArea == WhetherDisplayArea.M01.ToString())
                        {
                            if (isExtend)
                                mastscDxtendFieldData.Add(config.ColumnName, itemValue);
                            else
                                mastscFieIdDatas.Add(config.ColumnName, itemValue);
                        }
                        else
                        {
                            if (isExtend)
                                detailDxtendFieldData.Add(config.ColumnName, itemValue);
                            else
                                detailFieIdDatas.Add(config.ColumnName, itemValue);
                        }
                        objValue = null;
                    }
                }
                //特殊处理
                if (sysCodeGenInfo.TableName.ToLower() == "basic_location")
                {
                    mastscFieIdDatas.Add("BasicStorageId", CurrentUserInfo.CkId.ToString());
                    mastscDxtendFieldData.Add("basicStorageName", CkName);
                }

                //特殊处理仓库和单位
                if (sysCodeGenConfigInfos.Count(p => p.ColumnName.ToLower() == "basicstorageid" && p.WhetherDisplayArea == WhetherDisplayArea.M01.ToString()) > 0)
                {
                    if (!mastscFieIdDatas.ContainsKey("BasicStorageId")) mastscFieIdDatas.Add("BasicStorageId", CurrentUserInfo.CkId.ToString());
                    if (!mastscDxtendFieldData.ContainsKey("basicStorageName")) mastscDxtendFieldData.Add("basicStorageName", CkName);
                }
                // The same applies to sysOrgId; the org name is read from the database again for
                // every row.
                if (sysCodeGenConfigInfos.Count(p => p.ColumnName.ToLower() == "sysorgid" && p.WhetherDisplayArea == WhetherDisplayArea.M01.ToString()) > 0)
                {
                    if (!mastscFieIdDatas.ContainsKey("sysOrgId")) mastscFieIdDatas.Add("sysOrgId", CurrentUserInfo.OrgId.ToString());
                    if (!mastscDxtendFieldData.ContainsKey("sysOrgName"))
                    {
                        var orgname = _sysorg.DetachedEntities.FirstOrDefault(p => p.Id == CurrentUserInfo.OrgId)?.Name;
                        mastscDxtendFieldData.Add("sysOrgName", orgname);
                    }
                }

                //拼接分组键
                string masterKeyAndValue = string.Join(',', mastscFieIdDatas.Values.Select(u => $"'{u}'"));
                //查询当前组是否已存在
                var insertSql = insertSqls.Find(a => a.MasterKey == masterKeyAndValue);
                //插入主表
                if (insertSql == null)
                {
                    // A new master id is drawn only for the first row of a group; later rows reuse
                    // it as their detail foreign key.
                    long mastscTableId = YitIdHelper.NextId();
                    insertSqls.Add(new InsertSqlDto()
                    {
                        MasterId = mastscTableId,
                        MasterKey = masterKeyAndValue,
                        MasterSql = $"INSERT INTO {_dbProviderType.FixTableName(dbName, sysCodeGenInfo.TableName)}(Id,CreatedUserId,CreatedUserName,UpdatedUserId,CreatedTime,TenantId,IsDeleted,AAAAA," +
                                    $"{(mastscDxtendFieldData.Count > 0 ? "ExtendField," : "")}{string.Join(',', mastscFieIdDatas.Keys.Select(key => "`" + key + "`"))}) " +
                                    $"VALUES({mastscTableId},{CurrentUserInfo.UserId},'{EscapeSqlLiteral(_dbProviderType, CurrentUserInfo.Name)}',{importkey},'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',{(notenant ? 0 : CurrentUserInfo.TenantId)},{0},BBBBB," +
                                     $"{(mastscDxtendFieldData.Count > 0 ? "'" + EscapeExtendFieldJsonForSql(_dbProviderType, JsonConvert.SerializeObject(mastscDxtendFieldData)) + "'," : "")}{ masterKeyAndValue});",
                        DetailSql = detailFieIdDatas.Count <= 0 ? null : new List<string>()
                        {
                             $"INSERT INTO {_dbProviderType.FixTableName(dbName, sysCodeGenInfo.DetailTableName)}(Id,{sysCodeGenInfo.DetailKey},CreatedUserId,UpdatedUserId,CreatedUserName,CreatedTime,TenantId,IsDeleted,{(detailDxtendFieldData.Count > 0 ? "ExtendField," : "")}{string.Join(',', detailFieIdDatas.Keys.Select(key => "`" + key + "`"))}) " +
                             $"VALUES({YitIdHelper.NextId()},{mastscTableId},{CurrentUserInfo.UserId},{importkey},'{EscapeSqlLiteral(_dbProviderType, CurrentUserInfo.Name)}','{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',{(notenant ? 0 : CurrentUserInfo.TenantId)},{0},{(detailDxtendFieldData.Count > 0 ? "'" + EscapeExtendFieldJsonForSql(_dbProviderType, JsonConvert.SerializeObject(detailDxtendFieldData)) + "'," : "")}{ string.Join(',', detailFieIdDatas.Values.Select(u => $"'{u}'"))});"
                        },
                    });
                }
                else //插入明细表
                {
                    // A later row in an existing group adds a detail only when it has detail
                    // values; otherwise it contributes nothing. The group's first row may have had none.
                    if (detailFieIdDatas.Count > 0) //存在明细列数据，则新增明细
                        (insertSql.DetailSql ??= new List<string>()).Add($"INSERT INTO {_dbProviderType.FixTableName(dbName, sysCodeGenInfo.DetailTableName)}(Id,{sysCodeGenInfo.DetailKey},CreatedUserId,UpdatedUserId,CreatedUserName,CreatedTime,TenantId,IsDeleted,{(detailDxtendFieldData.Count > 0 ? "ExtendField," : "")}{string.Join(',', detailFieIdDatas.Keys.Select(key => "`" + key + "`"))}) " +
                                                $"VALUES({YitIdHelper.NextId()},{insertSql.MasterId},{CurrentUserInfo.UserId},{importkey},'{EscapeSqlLiteral(_dbProviderType, CurrentUserInfo.Name)}','{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',{(notenant ? 0 : CurrentUserInfo.TenantId)},{0},{(detailDxtendFieldData.Count > 0 ? "'" + EscapeExtendFieldJsonForSql(_dbProviderType, JsonConvert.SerializeObject(detailDxtendFieldData)) + "'," : "")}{string.Join(',', detailFieIdDatas.Values.Select(u => $"'{u}'"))});");
                }
            }

            //准备验证是否已存在
            if (lstKey.Count > 0)
            {
                string exsql = $"select DISTINCT {uniquekey} from {_dbProviderType.FixTableName(dbName, sysCodeGenInfo.TableName)} where IsDeleted=0 and {uniquekey} in('{string.Join("','", lstKey)}') ";
                if (!notenant)
                    exsql += " and Tenantid=" + curtenant.Id;

                if (sysCodeGenConfigInfos.Count(p => p.ColumnName.ToLower() == "basicstorageid" && p.WhetherDisplayArea == WhetherDisplayArea.M01.ToString()) > 0)
                    exsql += " and basicstorageid=" + CurrentUserInfo.CkId;

                if (sysCodeGenConfigInfos.Count(p => p.ColumnName.ToLower() == "sysorgid" && p.WhetherDisplayArea == WhetherDisplayArea.M01.ToString()) > 0)
                    exsql += " and sysorgid=" + CurrentUserInfo.OrgId;

                exsql = _dbProviderType.FixSql(exsql);
                var exquery = await exsql.SqlQueryAsync();
                List<string> lstKeyed = new List<string>();
                // Each key found is read back by the unique-key column name.
                for (int i = 0; i < exquery.Rows.Count; i++) lstKeyed.Add(exquery.Rows[i][uniquekey].ToString());
                if (lstKeyed.Count > 0)
                {
                    // All existing keys are reported in one message, joined with 、.
                    lstError.Add("已存在编码：" + string.Join("、", lstKeyed.ToArray()).Trim('、'));
                }
            }

            // Messages are joined with <br> for display, and no statement runs while any error is
            // recorded.
            if (lstError.Count > 0)
            {
                throw Oops.Oh(string.Join("<br>", lstError));
            }

            //执行导入前的插件方法
            var bf = await SaaSHelper.TryInvokeMethod("Plug", "BeforeImport", new object[] { _basicTableRep, param.MenuId, fileData });
            if (bf != null)
            {
                lstError = (List<string>)bf;
                if (lstError.Count > 0)
                {
                    throw Oops.Oh(string.Join("<br>", lstError));
                }
            }

            // A file whose rows all produced no master entry is rejected before anything is
            // written.
            if (insertSqls.Count == 0)
                throw Oops.Oh("导入文件无任何数据！");

            //写入 如果为Oracle则逐条执行
            var addResult = 0;
            // Oracle runs every statement on its own; other providers send all statements as one
            // batch.
            var isOracle = _dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase);
            if (isOracle)
            {
                foreach (var item in insertSqls)
                {
                    // Before execution each master statement loses the "AAAAA," column and its
                    // "BBBBB," value, so the column list and value list still line up. Boolean
                    // values were wrapped in quotes when the master key was built ('b'1''); this
                    // turns them back into bare bit literals, in the detail statements too.
                    string masterSql = item.MasterSql.Replace("AAAAA,", "").Replace("BBBBB,", "").Replace("'b'1''", "b'1'").Replace("'b'0''", "b'0'");
                    masterSql = _dbProviderType.FixSql(masterSql);
                    // Custom-locator pages run on that locator's repository and all others on the
                    // default repository; the detail statements follow their master so the master
                    // id they reference is written first.
                    addResult += icus ? await Db.GetSqlRepository<CustomDbContextLocator>().SqlNonQueryAsync(masterSql) : await db.SqlNonQueryAsync(masterSql);
                    if (item.DetailSql != null && item.DetailSql.Count > 0)
                    {
                        foreach (var detailSql in item.DetailSql)
                        {
                            string sql = _dbProviderType.FixSql(detailSql.Replace("'b'1''", "b'1'").Replace("'b'0''", "b'0'"));
                            addResult += icus ? await Db.GetSqlRepository<CustomDbContextLocator>().SqlNonQueryAsync(sql) : await db.SqlNonQueryAsync(sql);
                        }
                    }
                }
            }
            else
            {
                // The statements are appended one after another into one text, each ending in ";",
                // FixSql is applied once to the whole text, and the batch's affected count becomes
                // the result.
                string sqlStr = string.Empty;
                foreach (var item in insertSqls)
                {
                    // Same rewrite as the Oracle branch, applied to each master statement and its
                    // detail statements before they are appended to the single batch.
                    sqlStr += item.MasterSql.Replace("AAAAA,", "").Replace("BBBBB,", "").Replace("'b'1''", "b'1'").Replace("'b'0''", "b'0'");
                    if (item.DetailSql != null && item.DetailSql.Count > 0)
                        sqlStr += string.Join(' ', item.DetailSql).Replace("'b'1''", "b'1'").Replace("'b'0''", "b'0'");
                }
                sqlStr = _dbProviderType.FixSql(sqlStr);
                //使用原始sql
                addResult = icus ? await Db.GetSqlRepository<CustomDbContextLocator>().SqlNonQueryAsync(sqlStr) : await db.SqlNonQueryAsync(sqlStr);
            }
            // AfterImport runs only after the inserts succeed and gets importkey so it can find
            // the rows of this call; its return value is ignored.
            await SaaSHelper.TryInvokeMethod("Plug", "AfterImport", new object[] { _basicTableRep, param.MenuId, importkey });
            // The caller receives the affected-row total as reported by the repository.
            return addResult;
        }

        /// <summary>
        /// 加载导入文件数据
        /// </summary>
        /// <returns></returns>
        [HttpPost("loadData")]
        public async Task<object> LoadData([FromForm] ImportInput param)
        {
            SysCodeInfo configx = _codegen.GenerateCodeInfo(param.MenuId);
            // The provider name is needed here for escaping popup lookups and for FixSql and
            // FixTableName.
            string _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            SysCodeGen sysCodeGenInfo = configx.codeModel;
            if (sysCodeGenInfo == null)
                throw Oops.Oh("未找到页面配置信息");
            // Only detail (S01) columns are kept, so every column, write-back target and _Name
            // field found in this list is a detail one, and each returned row is built from the
            // detail dictionaries.
            List<SysCodeGenConfig> sysCodeGenConfigInfos = configx.codeList.Where(p => p.WhetherDisplayArea == WhetherDisplayArea.S01.ToString()).ToList();
            if (sysCodeGenConfigInfos == null || sysCodeGenConfigInfos.Count == 0)
                throw Oops.Oh("未找到字段配置信息");

            //获取字典
            List<SysDictType> dictTypeAll = await _sys_Dict_TypeRep.DetachedEntities.ToListAsync();
            List<SysDictData> dictDataAll = await _sys_Dict_DataRep.DetachedEntities.ToListAsync();
            if (dictTypeAll == null || dictDataAll == null)
                throw Oops.Oh("字典读取失败");

            string CkName = _basicStorageRep.DetachedEntities.FirstOrDefault(p => p.Id == CurrentUserInfo.CkId)?.Name;

            var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);

            //使用 MiniExcel 读取 excel 文件
            var fileData = MiniExcel.Query(param.FileData.OpenReadStream(), useHeaderRow: true).Cast<IDictionary<string, object>>();
            List<InsertSqlDto> insertSqls = new List<InsertSqlDto>();
            //[3] 准备进行各种验证了
            List<string> lstError = new List<string>();
            List<string> lstKey = new List<string>();//存放唯一列
            // The unique key is chosen from all columns, master ones included, as in ImportData,
            // but only the S01 columns kept above can match it.
            string uniquekey = "code"; //唯一键
            foreach (var fd in configx.codeList)
            {
                if (fd.WhetherDisplayArea == "M01" && fd.WhetherExtendField == "N" && !string.IsNullOrEmpty(fd.ExtendField))
                {
                    Dictionary<string, dynamic> expendx = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(fd.ExtendField);
                    if (expendx.vGet("unique", 0) == 1)
                    {
                        uniquekey = fd.ColumnName;
                        break;
                    }
                }
            }

            //单据、明细
            List<Dictionary<string, dynamic>> exceldata = new List<Dictionary<string, dynamic>>();
            //一行一行读取数据，然后进行验证
            int hh = 0;
            foreach (var item in fileData)
            {
                hh++;
                //主表的值
                Dictionary<string, dynamic> mastscFieIdDatas = new Dictionary<string, dynamic>();//主表列
                Dictionary<string, dynamic> mastscDxtendFieldData = new Dictionary<string, dynamic>();//主表扩展列
                //明细的值
                Dictionary<string, dynamic> detailFieIdDatas = new Dictionary<string, dynamic>();
                //明细扩展字段
                Dictionary<string, dynamic> detailDxtendFieldData = new Dictionary<string, dynamic>();

                //遍历配置值
                foreach (SysCodeGenConfig config in sysCodeGenConfigInfos.FindAll(a => a.WhetherAddTable == YesOrNot.Y.ToString()))
                {
                    bool isExtend = config.WhetherExtendField == YesOrNot.Y.ToString();

                    //如果主表列已定义，那么跳过
                    if (config.WhetherDisplayArea == WhetherDisplayArea.M01.ToString())
                    {
                        // Only the plain dictionaries are checked here; extend values use the
                        // add-or-replace logic further down.
                        if (mastscFieIdDatas.ContainsKey(config.ColumnName))
                        {
                            continue;
                        }
                    }
                    //如果明细表列已定义，那么跳过
                    else
                    {
                        if (detailFieIdDatas.ContainsKey(config.ColumnName))
                        {
                            continue;
                        }
                    }

                    //获取列值
                    string itemValue = "";
                    object objValue;
                    item.TryGetValue(config.ColumnComment, out objValue);//查看第一行是否存在指定内容的列
                                                                         //是否必填
                    if (config.WhetherRequired == YesOrNot.Y.ToString() && objValue == null)
                    {
                        lstError.Add($"第{hh}行，{config.ColumnComment}为必填项，不可为空");
                    }
                    else
                    {
                        if (config.EffectType != "lsh" && objValue == null)
                            continue;
                        // The value is neither trimmed nor escaped, since it is returned as data;
                        // only the popup query below escapes it.
                        if (objValue != null)
                            itemValue = objValue?.ToString();
                        switch (config.EffectType)
                        {
                            case "date":
                                // Same parsing as ImportData, with the same FormatException on
                                // unparsable text; there is no serial or boolean handling, so
                                // serial columns without a value are dropped at the empty check
                                // below.
                                itemValue = DateTime.Parse(itemValue).ToString("yyyy-MM-dd HH:mm:ss");
                                break;
                            //弹窗处理
                            case "tc":
                            case "stc":
                                //检查配置文档
                                if (string.IsNullOrEmpty(config.ExtendField))
                                {
                                    lstError.Add($"第{hh}行，{config.ColumnComment}字段未配置绑定关系");
                                    continue;
                                }
                                PopupDTO popupDTO = JsonConvert.DeserializeObject<PopupDTO>(config.ExtendField);

                                // The popup page's extend JSON is read with null-conditional
                                // access first, and the popup config is checked for null
                                // afterwards.
                                SysCodeInfo popupConfig = _codegen.GenerateCodeInfo(popupDTO.ChooseId);
                                bool popup_notenant = false;
                                if (!string.IsNullOrEmpty(popupConfig?.codeModel?.ExtendField))
                                {
                                    Dictionary<string, dynamic> expendx = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(popupConfig.codeModel.ExtendField);
                                    popup_notenant = expendx.vGet<bool>("notenant", false);
                                }
                                if (popupConfig == null)
                                {
                                    lstError.Add($"第{hh}行，{config.ColumnComment}字段配置的弹窗不存在");
                                    continue;
                                }

                                PopupWriteBackDTO whereColumnName = popupDTO.WriteBack.Find(a => a.To.ToLower().Equals(config.ColumnName.ToLower()));
                                //先查询数据是否存在
                                string queryDBName = popupConfig.codeModel.DatabaseName == "SaasDbContextLocator" ? (curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode) : App.Configuration["DbSet:MasterDb"];
                                // Only write-back sources that exist in the popup's column list,
                                // compared case-sensitively, are selected; the trailing comma is
                                // trimmed off when the query is built.
                                string files = "";//查询的列
                                foreach (PopupWriteBackDTO bk in popupDTO.WriteBack)
                                {
                                    SysCodeGenConfig fc = popupConfig.codeList.FirstOrDefault(p => p.ColumnName == bk.From);
                                    if (fc == null) continue;
                                    // Extend-field sources are pulled out of the ExtendField JSON
                                    // with JSON_UNQUOTE(JSON_EXTRACT(...)) and aliased to the source name,
                                    // so the result column is named like a plain column.
                                    if (fc.WhetherExtendField.ToUpper() == "Y") files += "JSON_UNQUOTE(JSON_EXTRACT(ExtendField, '$." + bk.From + "')) as " + bk.From + ",";
                                    else files += bk.From + ",";
                                }
                                // Here the lookup key is escaped, with a null key treated as an
                                // empty string.
                                string sql = $"select {files.Trim(',')} FROM {_dbProviderType.FixTableName(queryDBName, popupConfig.codeModel.TableName)} WHERE {whereColumnName.From} = '{EscapeSqlLiteral(_dbProviderType, itemValue ?? "")}' ";
                                // The tenant filter uses the resolved tenant record's Id unless
                                // the popup page is notenant.
                                if (!popup_notenant)
                                    sql += " and Tenantid=" + curtenant.Id;
                                sql = _dbProviderType.FixSql(sql);
                                var query = await sql.SqlQueryAsync();
                                if (query.Rows.Count > 0)
                                {
                                    foreach (var writeBackItem in popupDTO.WriteBack)
                                    {
                                        SysCodeGenConfig writeBackColumn = sysCodeGenConfigInfos.Find(a => a.ColumnName.ToLower() == writeBackItem.To.ToLower());
                                        // Write-back targets not among the page's columns, and
                                        // sources not in the popup's columns, are ignored in the preview.
                                        if (writeBackColumn == null || !query.Columns.Contains(writeBackItem.From))
                                            continue;
                                        // A database null converts to empty text when the value is
                                        // stored below.
                                        object writeBackValue = query.Rows[0][writeBackItem.From];
                                        // Each target is added when absent and replaced only by a
                                        // non-empty value, so an empty result never blanks a value
                                        // an earlier column already set.
                                        if (writeBackColumn.WhetherDisplayArea == WhetherDisplayArea.M01.ToString())
                                        {
                                            if (writeBackColumn.WhetherExtendField == YesOrNot.Y.ToString())
                                                if (!mastscDxtendFieldData.ContainsKey(writeBackColumn.ColumnName))
                                                    mastscDxtendFieldData.Add(writeBackColumn.ColumnName, writeBackValue.ToString());
                                                else if (writeBackValue != null && writeBackValue.ToString() != "")
                                                    mastscDxtendFieldData[writeBackColumn.ColumnName] = writeBackValue.ToString();
                                                else { }
                                            else
                                                if (!mastscFieIdDatas.ContainsKey(writeBackColumn.ColumnName))
                                                mastscFieIdDatas.Add(writeBackColumn.ColumnName, writeBackValue.ToString());
                                            else if (writeBackValue != null && writeBackValue.ToString() != "")
                                                mastscFieIdDatas[writeBackColumn.ColumnName] = writeBackValue.ToString();
                                            else { }
                                        }
                                        else
                                        {
                                            if (writeBackColumn.WhetherExtendField == YesOrNot.Y.ToString())
                                                if (!detailDxtendFieldData.ContainsKey(writeBackColumn.ColumnName))
                                                    detailDxtendFieldData.Add(writeBackColumn.ColumnName, writeBackValue.ToString());
                                                else if (writeBackValue != null && writeBackValue.ToString() != "")
                                                    detailDxtendFieldData[writeBackColumn.ColumnName] = writeBackValue.ToString();
                                                else { }
                                            else
                                                if (!detailFieIdDatas.ContainsKey(writeBackColumn.ColumnName))
                                                detailFieIdDatas.Add(writeBackColumn.ColumnName, writeBackValue.ToString());
                                            else if (writeBackValue != null && writeBackValue.ToString() != "")
                                                detailFieIdDatas[writeBackColumn.ColumnName] = writeBackValue.ToString();
                                            else { }
                                        }
                                    }
                                }
                                else
                                {
                                    lstError.Add($"第{hh}行，{config.ColumnComment}的值：{itemValue}未获取到对应信息，请检查数据是否存在");
                                    continue;
                                }
                                // As in ImportData, the typed key is cleared so the column keeps
                                // the looked-up value.
                                itemValue = "";
                                break;
                            //字典类型处理
                            case "enum":
                            case "select":
                                SysDictType dictType = dictTypeAll.Find(a => a.Code == config.DictTypeCode);
                                if (dictType == null)
                                {
                                    lstError.Add($"第{hh}行，{config.ColumnComment}字段填写的值为：{itemValue}，未找到对应的类型");
                                    continue;
                                }
                                SysDictData dictData = dictDataAll.Find(a => a.TypeId == dictType.Id && a.Value == itemValue.ToString());
                                if (dictData == null)
                                {
                                    lstError.Add($"第{hh}行，{config.ColumnComment}字段填写的值为：{itemValue}，未找到对应的信息");
                                    continue;
                                }
                                // The dictionary Code is stored unescaped, since this row is
                                // returned as data and not written as SQL.
                                itemValue = dictData.Code;
                                //检查是否有名称字段，如果有名称字段直接给名称字段赋值
                                SysCodeGenConfig kzfield = sysCodeGenConfigInfos.FirstOrDefault(a => a.WhetherExtendField == YesOrNot.Y.ToString() && a.ColumnName == (config.ColumnName + "_Name"));
                                if (kzfield == null)
                                    break;

                                // The _Name field follows the same add-or-replace rule, so an
                                // empty display Value does not overwrite an existing one.
                                if (kzfield.WhetherDisplayArea == WhetherDisplayArea.M01.ToString())
                                {
                                    if (kzfield.WhetherExtendField == "Y")
                                        if (!mastscDxtendFieldData.ContainsKey(kzfield.ColumnName))
                                            mastscDxtendFieldData.Add(kzfield.ColumnName, dictData.Value);
                                        else if (!string.IsNullOrEmpty(dictData.Value))
                                            mastscDxtendFieldData[kzfield.ColumnName] = dictData.Value;
                                        else { }
                                    else
                                        if (!mastscFieIdDatas.ContainsKey(kzfield.ColumnName))
                                        mastscFieIdDatas.Add(kzfield.ColumnName, dictData.Value);
                                    else if (!string.IsNullOrEmpty(dictData.Value))
                                        mastscFieIdDatas[kzfield.ColumnName] = dictData.Value;
                                    else { }
                                }
                                else
                                {
                                    if (kzfield.WhetherExtendField == "Y")
                                        if (!detailDxtendFieldData.ContainsKey(kzfield.ColumnName))
                                            detailDxtendFieldData.Add(kzfield.ColumnName, dictData.Value);
                                        else if (!string.IsNullOrEmpty(dictData.Value))
                                            detailDxtendFieldData[kzfield.ColumnName] = dictData.Value;
                                        else { }
                                    else
                                        if (!detailFieIdDatas.ContainsKey(kzfield.ColumnName))
                                        detailFieIdDatas.Add(kzfield.ColumnName, dictData.Value);
                                    else if (!string.IsNullOrEmpty(dictData.Value))
                                        detailFieIdDatas[kzfield.ColumnName] = dictData.Value;
                                    else { }
                                }
                                break;
                            default:
                                break;
                        }

                        // Empty values, including cleared popup keys, add nothing to the row.
                        if (itemValue == "") continue;
                        // Repeats of the unique key within the file are recorded as errors, and
                        // the repeating cell is not added to the row.
                        if (config.ColumnName.ToLower() == uniquekey.ToLower())
                        {
                            if (lstKey.Contains(itemValue))
                            {
                                lstError.Add($"第{hh}行，{config.ColumnComment}已重复");
                                continue;
                            }
                            else
                            {
                                lstKey.Add(itemValue);
                            }
                        }

                        //本列字段添加
                        if (config.WhetherDisplayArea == WhetherDisplayArea.M01.ToString())
                        {
                            if (isExtend)
                                if (!mastscDxtendFieldData.ContainsKey(config.ColumnName))
                                    mastscDxtendFieldData.Add(config.ColumnName, itemValue);
                                else if (!string.IsNullOrEmpty(itemValue))
                                    mastscDxtendFieldData[config.ColumnName] = itemValue;
                                else { }
                            else
                                if (!mastscFieIdDatas.ContainsKey(config.ColumnName))
                                mastscFieIdDatas.Add(config.ColumnName, itemValue);
                            else if (!string.IsNullOrEmpty(itemValue))
                                mastscFieIdDatas[config.ColumnName] = itemValue;
                            else { }
                        }
                        else
                        {
                            if (isExtend)
                                if (!detailDxtendFieldData.ContainsKey(config.ColumnName))
                                    detailDxtendFieldData.Add(config.ColumnName, itemValue);
                                else if (!string.IsNullOrEmpty(itemValue))
                                    detailDxtendFieldData[config.ColumnName] = itemValue;
                                else { }
                            else
                                if (!detailFieIdDatas.ContainsKey(config.ColumnName))
                                detailFieIdDatas.Add(config.ColumnName, itemValue);
                            else if (!string.IsNullOrEmpty(itemValue))
                                detailFieIdDatas[config.ColumnName] = itemValue;
                            else { }
                        }
                        objValue = null;
                    }
                }

                // Detail extend values are nested as a dictionary under the key ExtendField, e.g.
                // {qty: "2", ExtendField: {color: "red"}}, not serialized to a JSON string.
                if (detailDxtendFieldData.Count > 0)
                {
                    detailFieIdDatas.Add("ExtendField", detailDxtendFieldData);//添加扩展属性
                }
                // Every data row is appended, including one that ends up with no values, so the
                // list has one entry per row read from the sheet.
                exceldata.Add(detailFieIdDatas);
            }
            // The list is returned as it is; messages collected in lstError are not part of the
            // result.
            return exceldata;
        }
    }
}
