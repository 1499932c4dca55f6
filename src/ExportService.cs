/*
 * Builds an Excel download of one configured page's data. The menu id selects a code-generation
 * config, and its field list decides which requested fields become columns of a hand-built SQL
 * select over the main table (alias B), with a detail table (alias A) left-joined when any
 * requested field is a detail field. Filters come from the tenant, the selected ids, the search
 * parameters and warehouse rules. ApplyQueryDefaultFilter fills the search parameters from config
 * defaults, and GetWhereSql turns each one into SQL. The result table gets comment headers and
 * dictionary values for enums, and is then streamed out as xlsx.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MiniExcelLibs;
using NLogUtilityTool;
using NPOI.SS.Util;
using System.Data;
using Norlavo.SYS.Core;
using Norlavo.SYS.WMS.Application.SaaS;

namespace Norlavo.SYS.Application
{
    [ApiDescriptionSettings("SaaS", Name = "导出接口", Order = 100)]
    [Route("api/Export")]
    public class ExportService : IExportService, IDynamicApiController, ITransient
    {
        /// <summary>
        /// Supplies both the table-level model (codeModel) and the per-field config list (codeList)
        /// for a menu.
        /// </summary>
        private readonly ICodeGenConfigService _codegen;
        private readonly ISysTenantService _sysTenantService;
        private readonly IRepository<SysMenu> _sys_MenuRep;
        private readonly IRepository<SysDictType> _sys_Dict_TypeRep;
        private readonly IRepository<SysDictData> _sys_Dict_DataRep;
        public ExportService(ICodeGenConfigService codegen, ISysTenantService sysTenantService, IRepository<SysMenu> sys_MenuRep, IRepository<SysDictType> sys_Dict_TypeRep, IRepository<SysDictData> sys_Dict_DataRep)
        {
            _sysTenantService = sysTenantService;
            _sys_MenuRep = sys_MenuRep;
            _sys_Dict_TypeRep = sys_Dict_TypeRep;
            _sys_Dict_DataRep = sys_Dict_DataRep;
            _codegen = codegen;
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <returns></returns>
        [HttpPost("exportData")]
        public async Task<object> ExportData([FromBody] ExportInput input)
        {
            //根据菜单Id获得代码生成设置
            var sraaaa = _codegen.GenerateCodeInfo(input.MenuId);
            // codeModel carries the table names, database locator, export switch and extend JSON;
            // codeList carries one entry per field.
            var sratableinfo = sraaaa.codeModel;
            if (sratableinfo == null) throw Oops.Oh("未找到页面配置信息");
            if (sratableinfo.IsOpenExcel != true) throw Oops.Oh("未开启导出功能");
            var baseSql = "";
            var dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            // When the page's extend JSON sets notenant, the tenant id condition is left out of
            // the where clause below.
            bool notenant = false;
            if (!string.IsNullOrEmpty(sraaaa.codeModel.ExtendField))
            {
                var extendCfg = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(sraaaa.codeModel.ExtendField);
                notenant = extendCfg.vGet("notenant", false);
            }
            var configs = sraaaa.codeList;
            if (configs == null || configs.Count <= 0) throw Oops.Oh("未找到字段配置信息");
            //处理字段
            foreach (var info in configs)
            {
                // Detail-area fields (S01) get an "A_" prefix so they can be told apart from main
                // fields with the same column name; SQL building strips the prefix again.
                if (info.WhetherDisplayArea == "S01") info.ColumnName = "A_" + info.ColumnName;
                {
                    // Keeps export headers unique: for a main and a detail field sharing a comment
                    // such as "数量", whichever of the pair is the detail one becomes "数量_明细". After
                    // that, neither field finds a twin when its own turn comes.
                    var list = configs.Where(p => p.ColumnComment == info.ColumnComment && p.Id != info.Id);
                    foreach (var c in list)
                    {
                        int i = configs.FindIndex(p => p.Id == c.Id);
                        if (c.WhetherDisplayArea == "S01") configs[i].ColumnComment = c.ColumnComment + "_明细";
                        else info.ColumnComment = info.ColumnComment + "_明细";
                    }
                }
            }
            //datetable
            var data = input.Adapt<ExportInput>();
            // Replaced by the query result below; the select column order is what ties result
            // columns to data.Fields.
            var datatable = new DataTable();
            #region 明细字段处理
            bool HasDetail = false;
            // Requested names that match no config are dropped from data.Fields. That list drives
            // both the select list and the header renaming loop, so both see the same fields in
            // the same order.
            foreach (var field in input.Fields)
            {
                var c = configs.FirstOrDefault(p => p.ColumnName.ToLower() == field.ToLower());
                if (c == null)
                {
                    data.Fields.Remove(field);
                    continue;
                }
                // A single requested detail field is enough to switch the query to the
                // detail-joined form.
                if (c.WhetherDisplayArea == "S01") HasDetail = true;
            }
            var _tenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);
            // Tables under the SaaS locator live in the public database for public tenants, or
            // otherwise in the prefix-plus-ShortCode database; every other locator uses the master
            // database.
            var dbName = sratableinfo.DatabaseName == "SaasDbContextLocator" ? (_tenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + _tenant.ShortCode) : App.Configuration["DbSet:MasterDb"];
            var _sqlRepository = Db.GetSqlRepository();
            // For the custom locator the database name is blanked so table names are not
            // qualified, and the query runs on the custom context further down.
            bool isCustomSql = sratableinfo.DatabaseName == "CustomDbContextLocator";
            if (isCustomSql)
                dbName = "";
            var sqlText = "select ";
            #endregion
            // Each field becomes one select column aliased with the requested name, so result
            // column i matches data.Fields[i].
            foreach (var field in data.Fields)
            {
                var item = configs.FirstOrDefault(p => p.ColumnName.ToLower() == field.ToLower());
                // Detail names carry the "A_" prefix only in config; the real column name is the
                // rest of the string.
                string col = item.ColumnName.StartsWith("A_") ? item.ColumnName[2..] : item.ColumnName;//避免前面会有字段加了前缀
                if (item.WhetherExtendField == "Y")
                {
                    // Extend fields are read out of the row's ExtendField JSON, from A for detail
                    // fields and B otherwise. Oracle uses JSON_VALUE and the other providers use
                    // JSON_EXTRACT, and the REPLACE calls below strip JSON quotes and the literal
                    // null.
                    string Fs = $"{(dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase) ? $"JSON_VALUE({(item.WhetherDisplayArea == "S01" ? "A" : "B")}.ExtendField, '$.{col}')" : $"JSON_EXTRACT({(item.WhetherDisplayArea == "S01" ? "A" : "B")}.ExtendField, '$.{col}')")}";
                    sqlText += $"REPLACE ( REPLACE ( {Fs}, '\"', '' ), 'null', '' ) AS `{field}`,";
                }
                else
                {
                    if (item.EffectType == "enum")//枚举需要CONCAT一下，确保不是NULL值
                    {
                        var cfgname = (dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase) ? $"({(item.WhetherDisplayArea == "S01" ? "A." : "B.")}{col} || '')" : $"CONCAT({(item.WhetherDisplayArea == "S01" ? "A." : "B.")}{col},'')");
                        sqlText += $"{cfgname} AS `{field}`,";
                    }
                    else sqlText += $"{(item.WhetherDisplayArea == "S01" ? "A." : "B.")}{col} AS `{field}`,";
                }
            }
            // Starting from "1=1" lets every later condition be appended with a leading "and".
            string oderby = " where 1=1 ";
            if (!notenant)
                oderby += $" and B.Tenantid={CurrentUserInfo.TenantId} ";
            // A non-empty id list limits the export to those main-table rows.
            if (input.Ids.Length != 0)
            {
                oderby += $" and B.id in({string.Join(",", input.Ids)}) ";
            }
            // With no detail table or no detail field requested, only B is read. Otherwise the
            // query yields one row per detail line, each joined to its parent through DetailKey,
            // and deleted rows on both sides are excluded.
            if (string.IsNullOrEmpty(sratableinfo.DetailTableName) || !HasDetail)
            {
                sqlText = $"{sqlText.Trim(',')} from {SaaSHelper.FixTableName(dbProviderType, dbName, sratableinfo.TableName)} B ";
                oderby = $"{oderby} and B.IsDeleted=0 ";
            }
            else
            {
                sqlText = $"{sqlText.Trim(',')} from {SaaSHelper.FixTableName(dbProviderType, dbName, sratableinfo.DetailTableName)} A left join {SaaSHelper.FixTableName(dbProviderType, dbName, sratableinfo.TableName)} B on A.{sratableinfo.DetailKey}=B.Id";
                oderby += $" and A.IsDeleted=0 and B.IsDeleted=0 ";
            }
            var confField = sraaaa.codeList;
            // Defaults are merged before grouping so they take part in the same or-groups as user
            // parameters.
            input.SearchParameters = ApplyQueryDefaultFilter(input.SearchParameters, confField);
            // Parameters sharing an OrGroup go into one parenthesised block, which is ANDed onto
            // the where clause. Inside a block they are joined with "or", or with "and" when the
            // group key is empty. For example, two parameters in group "g1" give " and (c1 or
            // c2)".
            var orGroupList = input.SearchParameters.Select(p => p.OrGroup).Distinct().ToList();
            var fields = input.SearchParameters.Select(a => a.Field.ToLower()).ToList();
            foreach (var z in orGroupList)
            {
                var sqList = new List<string>();
                var paramList = input.SearchParameters.Where(p => p.OrGroup == z).ToList();
                foreach (var param in paramList)
                {
                    // If any config with this name is marked queryable, only queryable configs may
                    // match it below.
                    bool checkwhere = confField.Count(p => p.ColumnName.ToLower() == param.Field.ToLower() && p.QueryWhether == "Y") > 0;
                    // The detail config is tried first, using the "a_" form that the prefixing
                    // loop gave detail names, and then the main config. A parameter that matches
                    // neither adds nothing.
                    var inden = confField.FirstOrDefault(a => a.WhetherDisplayArea == "S01" && a.ColumnName.ToLower() == ("a_" + param.Field.ToLower())
                        && (!checkwhere || a.QueryWhether == "Y")
                        );
                    if (inden != null)
                    {
                        sqList.Add(GetWhereSql(inden, "A", param, dbProviderType));
                        continue;
                    }
                    var m = confField.FirstOrDefault(a => a.WhetherDisplayArea == "M01" && a.ColumnName.ToLower() == param.Field.ToLower()
                        && (!checkwhere || a.QueryWhether == "Y")
                        );
                    if (m != null)
                    {
                        sqList.Add(GetWhereSql(m, "B", param, dbProviderType));
                        continue;
                    }
                }
                // A group whose parameters all failed to match adds no empty parentheses.
                if (sqList.Count > 0)
                    oderby += $" and ({string.Join(string.IsNullOrEmpty(z) ? " and " : " or ", sqList)}) ";
            }
            // Location rows are limited to the current user's warehouse.
            if (sratableinfo.TableName.ToLower() == "basic_location")
                oderby += $" and B.BasicStorageId={CurrentUserInfo.CkId}";
            if (input.MenuId == 470727964209221 || input.MenuId == 470727520739397)//现存,历史库存
            {
                oderby += $" and B.BasicStorageId={CurrentUserInfo.CkId}";
                oderby += $" and B.AuditStatus=2";
            }
            // Any page with a live basicstorageid field is limited to the current warehouse; this
            // can repeat a condition added above, which does not change the result.
            if (sraaaa.codeList.Count(p => p.ColumnName.ToLower() == "basicstorageid" && p.IsDeleted == false) > 0)
                oderby += $" and B.basicstorageid={CurrentUserInfo.CkId}";
            sqlText += oderby;
            sqlText = SaaSHelper.FixSql(dbProviderType, sqlText);
            // The text is logged after provider adjustment, so the log shows exactly what is
            // executed.
            SqlLog.Write("export", sqlText, "");
            DataTable res;
            if (isCustomSql)
            {
                res = await Db.GetSqlRepository<CustomDbContextLocator>().SqlQueryAsync(sqlText);
            }
            else
            {
                res = await _sqlRepository.SqlQueryAsync(sqlText);
            }
            datatable = res;
            // Both dictionary tables are loaded once, without tracking, so enum lookups below run
            // in memory.
            var dict_types = await _sys_Dict_TypeRep.DetachedEntities.ToListAsync();
            var dict_datas = await _sys_Dict_DataRep.DetachedEntities.ToListAsync();
            for (int i = 0; i < data.Fields.Count; i++)
            {
                var item = configs.FirstOrDefault(p => p.ColumnName.ToLower() == data.Fields[i].ToLower());
                // Headers become the field comments, including any "_明细" suffix given earlier.
                datatable.Columns[i].ColumnName = item.ColumnComment;
                if (item.EffectType == "enum")
                {
                    var dictType = dict_types.Find(a => a.Code == item.DictTypeCode);
                    if (dictType != null)
                    {
                        for (int j = 0; j < datatable.Rows.Count; j++)
                        {
                            // Cells are matched by their text against dictionary codes of the
                            // field's type; a cell with no matching code keeps its stored value.
                            string value = datatable.Rows[j][i].ToString();
                            var dict_data = dict_datas.Find(a => a.TypeId == dictType.Id && a.Code == value);
                            if (dict_data != null)
                                datatable.Rows[j][i] = dict_data.Value;
                        }
                    }
                }
            }
            // MiniExcel writes the table into the memory stream, and its bytes are returned as a
            // file named BusName_yyyyMMdd.xlsx.
            using (var stream = new MemoryStream())
            {
                stream.SaveAs(datatable);
                FileContentResult result = await Task.FromResult(new FileContentResult(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
                {
                    FileDownloadName = $"{sratableinfo.BusName}_{DateTime.Now.ToString("yyyyMMdd")}.xlsx",
                });
                return result;
            }
        }
        /// <summary>
        /// 为空时补充默认值
        /// </summary>
        /// <param name="searchParameters"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        private List<Condition_Plus> ApplyQueryDefaultFilter(List<Condition_Plus> searchParameters, List<SysCodeGenConfig> fields)
        {
            // A null list becomes an empty one, so the caller can always run Select over the
            // result.
            if (searchParameters == null)
                searchParameters = new List<Condition_Plus>();
            foreach (var field in fields)
            {
                if (string.IsNullOrEmpty(field.ExtendField))
                    continue;
                // A field whose extend JSON fails to parse or convert is skipped silently and
                // contributes no default.
                try
                {
                    var extendCfg = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(field.ExtendField);
                    var defaultRaw = extendCfg?.vGet<string>("querydefault");
                    if (string.IsNullOrEmpty(defaultRaw))
                        continue;
                    // Defaults that mention {now} are not applied at all.
                    if (defaultRaw.Contains("{now}"))
                        continue;

                    // Splits on ASCII comma, full-width comma, pipe and slash, trims each part and
                    // drops empty ones; "a, b|c" becomes a, b, c and is stored as "a,b,c".
                    var normalizedValues = defaultRaw
                        .Split(new[] { ',', '，', '|', '/' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(v => v.Trim())
                        .Where(v => !string.IsNullOrEmpty(v))
                        .Select(v => string.Equals(v, "{now}", StringComparison.OrdinalIgnoreCase) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : v)
                        .ToList();

                    if (normalizedValues.Count == 0)
                        continue;

                    // The match is on field name ignoring case. Only a blank Extend or Value is
                    // filled in, so a value supplied by the user always takes precedence over the
                    // default.
                    var existing = searchParameters.FirstOrDefault(p => string.Equals(p.Field, field.ColumnName, StringComparison.OrdinalIgnoreCase));
                    if (existing == null)
                    {
                        searchParameters.Add(new Condition_Plus
                        {
                            Field = field.ColumnName,
                            Op = QueryTypeEnum.eq,
                            Value = string.Join(",", normalizedValues),
                            Extend = field.WhetherExtendField == "Y" ? "Y" : "N"
                        });
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(existing.Extend))
                            existing.Extend = field.WhetherExtendField == "Y" ? "Y" : "N";
                        if (string.IsNullOrWhiteSpace(existing.Value))
                            existing.Value = string.Join(",", normalizedValues);
                    }
                }
                catch
                {
                }
            }
            return searchParameters;
        }
        /// <summary>
        /// Maps the operator (default "="), splits the value into tokens and ORs one comparison per
        /// token inside parentheses. For example, eq with "a,b" on main column Code gives "(B.Code
        /// = 'a' or B.Code = 'b')".
        /// </summary>
        private string GetWhereSql(SysCodeGenConfig configs, string tableName, Condition_Plus condition, string dbProviderType = "MySql")
        {
            var conditionArr = new List<string>();
            var Str = "";
            var oper = "=";
            if (condition.Op == QueryTypeEnum.like) oper = "like";
            else if (condition.Op == QueryTypeEnum.le) oper = "<=";
            else if (condition.Op == QueryTypeEnum.ge) oper = ">=";
            else if (condition.Op == QueryTypeEnum.lt) oper = "<";
            else if (condition.Op == QueryTypeEnum.gt) oper = ">";
            else if (condition.Op == QueryTypeEnum.ll) oper = "!=";
            // Every supported separator is turned into a space so a single split handles them all.
            var valList = condition.Value.ToString().Trim().Replace(",", " ").Replace("，", " ").Replace("|", " ").Replace("/", " ");
            // An empty value yields an always-true condition, so the surrounding group stays valid
            // SQL.
            if (valList == "") return "1=1";
            char spacer = ' ';
            // A lone timestamp contains a space between date and time, so it is split on ','
            // instead; none is left after the replacements, which keeps it as one token.
            if (System.Text.RegularExpressions.Regex.IsMatch(valList, @"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$"))
            {
                spacer = ',';
            }
            var conditionArr1 = valList.Split(spacer);
            foreach (var cr in conditionArr1)
            {
                if (cr.Trim() == "") continue;
                var val = EscapeSqlValue(cr.Trim(), dbProviderType);
                // For like, the token is wrapped in % with || on Oracle and CONCAT elsewhere;
                // other operators compare against a quoted literal.
                var cr1 = oper == "like" ? (dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase) ? "'%' || '" + val + "' || '%'" : "CONCAT('%', '" + val + "','%')") : "'" + val + "'";
                // Extend fields are compared through their JSON value; on MySQL JSON_UNQUOTE drops
                // the quotes so the text compares as a plain string.
                if (condition.Extend.ToUpper() == "Y")
                {
                    var expressionForExtField = (dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase) ? $"JSON_VALUE({tableName}.ExtendField, '$.{(configs.ColumnName.StartsWith("A_") ? configs.ColumnName[2..] : configs.ColumnName)}')" : $"JSON_UNQUOTE(JSON_EXTRACT({tableName}.ExtendField, '$.{(configs.ColumnName.StartsWith("A_") ? configs.ColumnName[2..] : configs.ColumnName)}'))");
                    conditionArr.Add($"{expressionForExtField} {oper} {cr1}");
                }
                else
                    conditionArr.Add($"{tableName}.{(configs.ColumnName.StartsWith("A_") ? configs.ColumnName[2..] : configs.ColumnName)} {oper} {cr1}");
            }
            Str += "(" + string.Join(" or ", conditionArr) + ")";
            return Str;
        }
        /// <summary>
        /// Doubles single quotes, so O'Brien becomes O''Brien. Outside Oracle it also doubles
        /// backslashes, because MySQL string literals treat a backslash as an escape character.
        /// </summary>
        private static string EscapeSqlValue(string value, string dbProviderType)
        {
            if (!dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase))
                value = value.Replace("\\", "\\\\");
            return value.Replace("'", "''");
        }
    }
}
