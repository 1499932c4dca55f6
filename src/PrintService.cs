/*
 * Exposes print endpoints under api/Print that turn a configured business record into printable
 * HTML or into a label print job. PrintData reads the menu's code-gen table and field
 * configuration and the stored HTML template. It queries the master row (fields marked M01) and
 * the detail rows (fields marked S01) from the tenant's database with SQL built from that
 * configuration, formats each value by its effect type, and writes it into 【column comment】
 * tokens. While the HTML is being built, the placeholders AAAAA, BBBBB and CCCCC mark the row
 * insertion point, the page-break table split and the footer colspan; they are resolved only in
 * the final return. PrintBar reads one row as a dictionary and hands it to BarTenderPrint, which
 * sends it as a named JSON file through _wmsHttp, while Get and Update load and save the
 * BasicPrint template for a menu.
 */
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Furion.FriendlyException;
using Microsoft.EntityFrameworkCore;
using Norlavo.SYS.Core;
using Norlavo.SYS.WMS.Application.SaaS;

namespace Norlavo.SYS.Application
{
    
    
    /// <summary>
    /// 打印服务
    /// </summary>
    [ApiDescriptionSettings("SaaS", Name = "打印接口", Order = 100)]
    [Route("api/Print")]
    public class PrintService : IPrintService, IDynamicApiController, ITransient
    {
        private readonly IRepository<SysMenu> _sys_MenuRep; 
        private readonly IRepository<SysDictType> _sys_Dict_TypeRep;
        private readonly IRepository<SysDictData> _sys_Dict_DataRep;
        /// <summary>
        /// Templates live behind SaasDbContextLocator; PrintBar also uses this repository to run
        /// its raw SELECT.
        /// </summary>
        private readonly IRepository<Norlavo.SYS.Core.BasicPrint, SaasDbContextLocator> _basicPrintRep;
        private readonly ISysTenantService _sysTenantService;
        /// <summary>
        /// Source of the per-menu table settings (TableName, DetailTableName, DetailKey,
        /// IsOpenPrint) and field list that drive every query here.
        /// </summary>
        private readonly ICodeGenConfigService _codegen; 
        /// <summary>
        /// Transport for BarTenderPrint; it receives the serialized PrintCreateFile.
        /// </summary>
        private readonly IWmsHttp _wmsHttp;

        public PrintService(IRepository<SysMenu> sys_MenuRep, IRepository<SysDictType> sys_Dict_TypeRep, IRepository<SysDictData> sys_Dict_DataRep,
            IRepository<Norlavo.SYS.Core.BasicPrint, SaasDbContextLocator> basicPrintRep,
            ISysTenantService sysTenantService,ICodeGenConfigService codegen, IWmsHttp wmsHttp)
        {
            _sys_MenuRep = sys_MenuRep;
            _sys_Dict_TypeRep = sys_Dict_TypeRep;
            _sys_Dict_DataRep = sys_Dict_DataRep;
            _basicPrintRep = basicPrintRep;
            _sysTenantService = sysTenantService;
            _codegen = codegen;
            _wmsHttp = wmsHttp;
        }


        /// <summary>
        /// Returns the filled HTML on success and a string starting with "Error：" on any failure,
        /// so callers must check the text rather than the HTTP status.
        /// </summary>
        [HttpPost("printData")]
        public async Task<object> PrintData([FromBody] PrintInput input)
        {
            try
            {
                // Falls back to "MySql" when the setting is absent; the value is passed to both
                // SaaSHelper.FixTableName and SaaSHelper.FixSql.
                string _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
                //1.获取模块配置信息
                SysCodeInfo config = _codegen.GenerateCodeInfo(input.MenuId);
                // Table-level settings; a null model or a disabled print flag ends the call with
                // an Oops exception, which the outer catch turns into an "Error：" string.
                SysCodeGen tableInfo = config.codeModel;
                if (tableInfo == null)
                    throw Oops.Oh("未找到页面配置信息");
                if (!tableInfo.IsOpenPrint)
                    throw Oops.Oh("未开启打印功能");
                // Each field's WhetherDisplayArea decides its section: "M01" fields fill the
                // master part and "S01" fields fill the repeated detail rows.
                var sysCodeGenConfigInfos = config.codeList.ToList();
                if (sysCodeGenConfigInfos == null || sysCodeGenConfigInfos.Count <= 0)
                    throw Oops.Oh("未找到字段配置信息");
                //2.获取3P配置信息
                BasicPrint printInfo = await _basicPrintRep.DetachedEntities.Where(a=>a.MenuId==input.MenuId).FirstOrDefaultAsync();
                // The template is the first BasicPrint row whose MenuId matches the request's
                // MenuId.
                if (printInfo == null)
                    throw Oops.Oh("未找到打印模板");

                //3.拆分模板页面
                var expend = JsonConvert.DeserializeObject<Dictionary<string, string>>(printInfo.ExtendField??"{}");
                // Zero, whether missing or empty, means no paging: all detail rows go into one
                // table with no page footers.
                int pagerows = 0;
                // A value that is present but not an integer returns "Error：pagerows" directly
                // instead of throwing.
                if (expend.ContainsKey("pagerows") && !string.IsNullOrEmpty(expend["pagerows"]))
                { 
                    if (!int.TryParse(expend["pagerows"], out pagerows))
                        return "Error：pagerows";
                }
                int margintop = 0;
                if (expend.ContainsKey("margintop") && !string.IsNullOrEmpty(expend["margintop"]))
                {
                    if (!int.TryParse(expend["margintop"], out margintop))
                        return "Error：margintop";
                }

                // The stored template is not modified; every later Replace works on this local
                // copy.
                var html = printInfo.HTML;
                // With a positive offset, every exact margin-top:300px style is removed, and every
                // class="xb" element gets a relative top offset and a forced page break before it.
                if (margintop > 0)
                    html = html.Replace("style=\"margin-top:300px\"", "").Replace("class=\"xb\"", "class=\"xb\" style=\"position:relative;top: " + margintop.ToString() + "px;page-break-before: always;\"");

                
                // Gets the text strictly between the first "</thead>" and the following "</tbody>"
                // (both markers excluded), then replaces every occurrence of it with the AAAAA
                // insertion point. Detail rows are later added in front of AAAAA, so they are
                // built from the template rather than from what sat there.
                var bodyhtml = RegexSub(html,"</thead>","</tbody>");
                if (bodyhtml != "")
                    html = html.Replace(bodyhtml, "</thead><tbody>AAAAA");
                // The inner cells of the row tagged id="bodytr". They are taken before any master
                // token is filled, so master tokens in this row template stay raw until the second
                // master pass.
                var trhtml = RegexSub(bodyhtml,"<tr id=\"bodytr\">","</tr>");

                // All dictionary types and data are loaded once, so each enum lookup below is an
                // in-memory search.
                var dictTypeAll =await _sys_Dict_TypeRep.DetachedEntities.ToListAsync();
                var dictDataAll = await _sys_Dict_DataRep.DetachedEntities.ToListAsync();
                //获取当前租户
                SysTenant curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);
                // Public tenants use the shared DbSet:PublicDb database; other tenants use
                // DbSet:SaaSPrefix followed by their ShortCode. If no tenant matches, curtenant is
                // null and the property access throws into the catch.
                string dbName = curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : (App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode);
                string MasterDBName = App.Configuration["DbSet:MasterDb"];
                //4.填充主表
                IEnumerable<SysCodeGenConfig> m01 = sysCodeGenConfigInfos.Where(p => p.WhetherDisplayArea == "M01" );
                // Builds the master SELECT column by column, ending each entry with a comma that
                // is trimmed afterwards.
                var sql01 = "select ";
                foreach(var item in m01)
                {
                    var field = item.ColumnName;
                    // Extended fields are read from the ExtendField JSON column. Both REPLACEs
                    // strip every double quote and every literal "null" from the extracted text,
                    // so a JSON string "abc" comes back as abc.
                    if (item.WhetherExtendField== "Y")
                        sql01 += "REPLACE ( REPLACE ( JSON_EXTRACT( ExtendField, '$." + field + "' ), '\"', '' ), 'null', '' ) AS '" + field + "',";
                    else
                    {
                        // Enum columns are concatenated with '' so the stored code comes back as
                        // text and can be matched against the string Code of the dictionary data.
                        if(item.EffectType== "enum")
                            sql01 += $"CONCAT(`{field}`,'') AS " + field + ",";
                        else
                            sql01 += "`" + field + "`,";
                    }
                }
                // The master row is chosen by the request Id on the configured TableName.
                sql01 = sql01.Trim(',') + " from " + SaaSHelper.FixTableName(_dbProviderType,dbName, tableInfo.TableName) + " where id="+ input.Id;
                // The final SQL is logged after SaaSHelper.FixSql, so the log holds the same text
                // that is run.
                sql01 = SaaSHelper.FixSql(_dbProviderType,sql01);
                SqlLog.Write("print1", sql01, JsonConvert.SerializeObject(input));
                DataTable dt1 =  Db.GetSqlRepository().SqlQuery(sql01);
                // Every later master lookup reads Rows[0], so an empty result must stop here.
                if (dt1.Rows.Count == 0)
                    throw Oops.Oh("未找到对应数据");
               
                // First master pass: fills master tokens everywhere in the template except inside
                // the detail body, which was already swapped for AAAAA.
                foreach (var item in m01)
                {
                    var field = item.ColumnName;
                    // A database NULL reads back as DBNull, whose ToString is empty, so
                    // empty-value checks below also cover NULL.
                    string itemvalue = dt1.Rows[0][field].ToString();

                    // An enum shows the dictionary Value whose type matches DictTypeCode and whose
                    // Code equals the stored code. A missing type or a missing code prints as
                    // empty text, not as the raw code.
                    if (item.EffectType == "enum")
                    {
                        var dictType = dictTypeAll.Find(a => a.Code == item.DictTypeCode);
                        if (dictType != null)
                        {
                            var dictData = dictDataAll.Find(a => a.TypeId == dictType.Id && a.Code == itemvalue);
                            if (dictData != null)
                                itemvalue = dictData.Value;
                            else
                                itemvalue = "";
                        }
                        else
                            itemvalue = "";
                    }
                    else if (item.EffectType == "datetime" || item.EffectType == "date")
                    {
                        if (!string.IsNullOrEmpty(itemvalue))
                        {
                            DateTime dateValue;
                            if (!DateTime.TryParse(itemvalue, out dateValue))
                                return "Error：" + item.ColumnName;
                            // The minimum DateTime value prints as empty and a midnight time as the date only.
                            // A parse failure ends the whole print with "Error：" and the column name.
                            itemvalue = dateValue.ToString("yyyy-MM-dd HH:mm:ss").Replace(" 00:00:00","").Replace("0001-01-01","");
                        }

                    }
                    else if (item.EffectType == "integer")
                    {
                        // 处理.0格式：先去掉小数点及后面的0，再处理其他小数
                        if (!string.IsNullOrEmpty(itemvalue))
                        {
                            // Trailing zeros are trimmed only when a dot is present, so "100"
                            // stays "100". "12.00" becomes "12." and then "12", which parses.
                            // "12.50" becomes "12.5", which fails and returns "Error：" with the
                            // column name.
                            string processedValue = itemvalue.Contains('.') 
                                ? itemvalue.TrimEnd('0').TrimEnd('.') 
                                : itemvalue;
                            
                            int intValue;
                            if (!int.TryParse(processedValue, out intValue))
                                return "Error：" + item.ColumnName;
                            itemvalue = intValue.ToString();
                        }
                    }
                    else if (item.EffectType == "decimal")
                    {
                        if (!string.IsNullOrEmpty(itemvalue))
                        {
                            decimal decimalValue;
                            if (!decimal.TryParse(itemvalue, out decimalValue))
                                return "Error：" + item.ColumnName;
                            // The format keeps at most five decimals and drops trailing zeros:
                            // "3.14000" prints as "3.14" and "2.000000" as "2".
                            itemvalue = decimalValue.ToString("0.#####");
                        }
                    }
                    // Template tokens are the column comment in 【】. Every occurrence is replaced
                    // by the value, HTML-encoded.
                    html = html.Replace("【" + item.ColumnComment + "】", WebUtility.HtmlEncode(itemvalue));
                }
                //5.填充子表
                IEnumerable<SysCodeGenConfig> s01 = sysCodeGenConfigInfos.Where(p => p.WhetherDisplayArea == "S01" );
                // The number of detail columns whose token occurs in the row template; it replaces
                // CCCCC so each page footer cell spans the whole row.
                int cols = 0;
                // Without S01 fields no rows are added, and AAAAA is simply removed at the end.
                if (s01.Count() > 0)
                {
                    var sql02 = "select ";
                    foreach (var item in s01)
                    {
                        var field = item.ColumnName;
                        if (item.WhetherExtendField == "Y")
                            sql02 += "REPLACE ( REPLACE ( JSON_EXTRACT( ExtendField, '$." + field + "' ), '\"', '' ), 'null', '' ) AS '" + field + "',";
                        else
                        {
                            if (item.EffectType == "enum")
                                sql02 += $"CONCAT(`{field}`,'') AS " + field + ",";
                            else
                                sql02 += "`" + field + "`,";
                        }
                    }
                    // Detail rows are the non-deleted rows of DetailTableName whose DetailKey
                    // column equals the request Id.
                    sql02 = sql02.Trim(',') + " from " + SaaSHelper.FixTableName(_dbProviderType,dbName, tableInfo.DetailTableName) + " where isdeleted=0 and "+tableInfo.DetailKey+"=" + input.Id;
                    
                    // 添加DetailIds过滤条件
                    if (!string.IsNullOrEmpty(input.DetailIds))
                    {
                        // 支持逗号分隔的多个ID
                        sql02 += " AND Id IN (" + ToIdList(input.DetailIds) + ")";
                    }
                    // Only one sort column is used: the lowest-Sort S01 field flagged
                    // WhetherOrderBy "Y". Without one, the database's own row order is kept.
                    var px = s01.OrderBy(p=>p.Sort).FirstOrDefault(p => p.WhetherOrderBy == "Y");
                    if (px!=null)
                    {
                        if (px.WhetherExtendField == "Y")
                            sql02 += " order by JSON_UNQUOTE(JSON_EXTRACT(ExtendField, '$." + px.ColumnName + "'))";
                        else
                            sql02 += " order by `" + px.ColumnName + "`";
                    }
                    sql02 = SaaSHelper.FixSql(_dbProviderType,sql02);
                    SqlLog.Write("print2", sql02, JsonConvert.SerializeObject(input));
                    DataTable dt2 = Db.GetSqlRepository().SqlQuery(sql02);
                    // The page count rounds up: 25 rows with pagerows 10 give 25/10 = 2, plus 1
                    // for the remainder, so 3 pages. With paging off it stays 0 and is never
                    // printed.
                    var pages = pagerows == 0 ? 0 : dt2.Rows.Count / pagerows + (dt2.Rows.Count % pagerows > 0 ? 1 : 0);
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        //限制行数
                        if (pagerows > 0 && i>0 && (i% pagerows == 0))
                        {
                            // Runs before row i when i is a multiple of pagerows. It closes the
                            // page with a footer such as 第1页，共3页 at i = 10, then BBBBB for the
                            // table split, then AAAAA again so later rows land after the split.
                            html = html.Replace("AAAAA", "<tr><td colspan=\"CCCCC\"  " +
                                "style=\"text-align:right;word-break: break-all; border: 1px solid;  color:#666 ;padding-right:10px\">第"+ (i / pagerows)+ "页，共"+pages+"页</td></tr>" +
                                "BBBBBAAAAA");
                        }
                        // Each data row starts from a fresh copy of the template cells, so tokens
                        // filled for one row never leak into the next.
                        string trmb = "<tr>" + trhtml + "</tr>";
                        foreach (var item in s01)
                        {
                            var field = item.ColumnName;
                            // Counted only while building the first row, so each matching column
                            // adds one to cols.
                            if (i == 0 && trmb.Contains("【" + item.ColumnComment + "】"))
                                cols++;

                            // Columns titled 序号, 行号 or 序 (after trimming) get the 1-based row
                            // position instead of the queried value, and this value is not
                            // HTML-encoded.
                            if (item.ColumnComment.Trim() == "序号" || item.ColumnComment.Trim() == "行号" || item.ColumnComment.Trim() == "序")
                                trmb = trmb.Replace("【" + item.ColumnComment + "】", (i + 1).ToString());
                            else
                            {
                                // Values are formatted by the same rules as the master fields, and
                                // a parse failure ends the whole print in the same way.
                                string itemvalue = dt2.Rows[i][field].ToString();
                                if (item.EffectType == "enum")
                                {
                                    var dictType = dictTypeAll.Find(a => a.Code == item.DictTypeCode);
                                    if (dictType != null)
                                    {
                                        var dictData = dictDataAll.Find(a => a.TypeId == dictType.Id && a.Code == itemvalue);
                                        if (dictData != null)
                                            itemvalue = dictData.Value;
                                        else
                                            itemvalue = "";
                                    }
                                    else
                                        itemvalue = "";
                                }
                                else if (item.EffectType == "datetime" || item.EffectType == "date")
                                {
                                    if (!string.IsNullOrEmpty(itemvalue))
                                    {
                                        DateTime dateValue;
                                        if (!DateTime.TryParse(itemvalue, out dateValue))
                                            return "Error：" + item.ColumnName;
                                        itemvalue = dateValue.ToString("yyyy-MM-dd HH:mm:ss").Replace(" 00:00:00", "").Replace("0001-01-01", "");
                                    }

                                }
                                else if (item.EffectType == "integer")
                                {
                                    // 处理.0格式：先去掉小数点及后面的0
                                    if (itemvalue.Contains("."))
                                        itemvalue = itemvalue.TrimEnd('0').TrimEnd('.');
                                    
                                    // Trimming runs before the empty check here, but an empty
                                    // value contains no dot, so the outcome matches the master
                                    // branch.
                                    if (!string.IsNullOrEmpty(itemvalue))
                                    {
                                        int intValue;
                                        if (!int.TryParse(itemvalue, out intValue))
                                            return "Error：" + item.ColumnName;
                                        itemvalue = intValue.ToString();
                                    }
                                }
                                else if (item.EffectType == "decimal")
                                {
                                    if (!string.IsNullOrEmpty(itemvalue))
                                    {
                                        decimal decimalValue;
                                        if (!decimal.TryParse(itemvalue, out decimalValue))
                                            return "Error：" + item.ColumnName;
                                        itemvalue = decimalValue.ToString("0.#####");
                                    }
                                }
                                trmb = trmb.Replace("【" + item.ColumnComment + "】", WebUtility.HtmlEncode(itemvalue));
                            }
                        }
                        // The footer of the last page is added after its final row. For example,
                        // with 25 rows and pagerows 10, row 24 gives 24/10 + 1 = 3, so it reads
                        // 第3页，共3页.
                        if (pagerows > 0 && (i == dt2.Rows.Count - 1))
                        {
                            trmb += "<tr><td colspan=\"CCCCC\"  " +
                                "style=\"text-align:right;word-break: break-all; border: 1px solid;  color:#666 ;padding-right:10px\">第" + (i / pagerows + 1) + "页，共" + pages + "页</td></tr>";
                        }

                        // Inserting in front of AAAAA keeps the rows in query order and keeps the
                        // placeholder after the last row.
                        html = html.Replace("AAAAA", trmb + "AAAAA");
                    }
                }

                // Takes everything between the first rowtable table's id attribute and its first
                // "<tbody>". BBBBB reopens a table with this text, so every page repeats the same
                // table attributes and header.
                var divAfter = RegexSub(html,"<table id=\"rowtable\"","<tbody>");


                // Second master pass. Detail rows were copied from a row template taken before the
                // first pass, so master tokens placed inside that row are only filled here.
                foreach (var item in m01)
                {
                    var field = item.ColumnName;
                    string itemvalue = dt1.Rows[0][field].ToString();
                    if (item.EffectType == "enum")
                    {
                        var dictType = dictTypeAll.Find(a => a.Code == item.DictTypeCode);
                        if (dictType != null)
                        {
                            var dictData = dictDataAll.Find(a => a.TypeId == dictType.Id && a.Code == itemvalue);
                            if (dictData != null)
                                itemvalue = dictData.Value;
                            else
                                itemvalue = "";
                        }
                        else
                            itemvalue = "";
                    }
                    else if (item.EffectType == "datetime" || item.EffectType == "date")
                    {
                        if (!string.IsNullOrEmpty(itemvalue))
                        {
                            DateTime dateValue;
                            if (!DateTime.TryParse(itemvalue, out dateValue))
                                return "Error：" + item.ColumnName;
                            itemvalue = dateValue.ToString("yyyy-MM-dd HH:mm:ss").Replace(" 00:00:00", "").Replace("0001-01-01", "");
                        }

                    }
                    else if (item.EffectType == "integer")
                    {
                        // 处理.0格式：先去掉小数点及后面的0，再处理其他小数
                        if (!string.IsNullOrEmpty(itemvalue))
                        {
                            string processedValue = itemvalue.Contains('.') 
                                ? itemvalue.TrimEnd('0').TrimEnd('.') 
                                : itemvalue;
                            
                            int intValue;
                            if (!int.TryParse(processedValue, out intValue))
                                return "Error：" + item.ColumnName;
                            itemvalue = intValue.ToString();
                        }
                    }
                    else if (item.EffectType == "decimal")
                    {
                        if (!string.IsNullOrEmpty(itemvalue))
                        {
                            decimal decimalValue;
                            if (!decimal.TryParse(itemvalue, out decimalValue))
                                return "Error：" + item.ColumnName;
                            itemvalue = decimalValue.ToString("0.#####");
                        }
                    }
                    html = html.Replace("【" + item.ColumnComment + "】", WebUtility.HtmlEncode(itemvalue));
                }

                // Resolves the placeholders and the built-in tokens. BBBBB becomes a closing tbody
                // and table followed by a reopened table with the saved header, and 【当前时间】 uses
                // server local time.
                return html.Replace("AAAAA", "")
                    .Replace("CCCCC",cols.ToString())
                    .Replace("BBBBB", "</tbody></table><table" + divAfter + "<tbody>")
                    .Replace("【当前用户】", CurrentUserInfo.Name)
                    .Replace("【当前租户】", curtenant.Name)
                    .Replace("【Logo】", curtenant.LogoUrl)
                    .Replace("【当前时间】", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception ex)
            {
                // Every exception, including the Oops messages above, is returned as text instead
                // of being raised.
                return "Error：" + ex.Message;
            }
        }

        /// <summary>
        /// Runs the same template, paging and detail-query steps as PrintData, but without a master
        /// row or DetailKey filter. It returns the fixed text 处理完成 instead of HTML.
        /// </summary>
        [HttpPost("printList")]
        public async Task<object> PrintList([FromBody] PrintInput input)
        {
            try
            {
                //1.获取模块配置信息
                SysCodeInfo config = _codegen.GenerateCodeInfo(input.MenuId);
                SysCodeGen tableInfo = config.codeModel;
                if (tableInfo == null)
                    throw Oops.Oh("未找到页面配置信息");
                if (!tableInfo.IsOpenPrint)
                    throw Oops.Oh("未开启打印功能");
                var sysCodeGenConfigInfos = config.codeList.ToList();
                if (sysCodeGenConfigInfos == null || sysCodeGenConfigInfos.Count <= 0)
                    throw Oops.Oh("未找到字段配置信息");
                //2.获取3P配置信息
                BasicPrint printInfo = await _basicPrintRep.DetachedEntities.Where(a => a.MenuId == input.MenuId).FirstOrDefaultAsync();
                if (printInfo == null)
                    throw Oops.Oh("未找到打印模板");

                //3.拆分模板页面
                var expend = JsonConvert.DeserializeObject<Dictionary<string, string>>(printInfo.ExtendField??"{}");
                int pagerows = 0;
                if (expend.ContainsKey("pagerows") && !string.IsNullOrEmpty(expend["pagerows"]))
                {
                    if (!int.TryParse(expend["pagerows"], out pagerows))
                        return "Error:pagerows";
                }
                int margintop = 0;
                if (expend.ContainsKey("margintop") && !string.IsNullOrEmpty(expend["margintop"]))
                {
                    if (!int.TryParse(expend["margintop"], out margintop))
                        return "Error:margintop";
                }
                var html = printInfo.HTML;
                if (margintop > 0)
                    html = html.Replace("style=\"margin-top:300px\"", "").Replace("class=\"xb\"", "class=\"xb\" style=\"position:relative;top: " + margintop.ToString() + "px;page-break-before: always;\"");

                var bodyhtml = RegexSub(html, "</thead>", "</tbody>");
                if (bodyhtml != "")
                    html = html.Replace(bodyhtml, "</thead><tbody>AAAAA");
                var trhtml = RegexSub(bodyhtml, "<tr id=\"bodytr\">", "</tr>");

                var dictTypeAll =await _sys_Dict_TypeRep.DetachedEntities.ToListAsync();
                var dictDataAll = await _sys_Dict_DataRep.DetachedEntities.ToListAsync();




                //获取当前租户
                SysTenant curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);
                string dbName = curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : (App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode);

                string _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
                string MasterDBName = App.Configuration["DbSet:MasterDb"];

                //5.填充子表
                IEnumerable<SysCodeGenConfig> s01 = sysCodeGenConfigInfos.Where(p => p.WhetherDisplayArea == "S01");
                int cols = 0;
                if (s01.Count() > 0)
                {
                    var sql02 = "select ";
                    foreach (var item in s01)
                    {
                        var field = item.ColumnName;
                        if (item.WhetherExtendField == "Y")
                            sql02 += "REPLACE ( REPLACE ( JSON_EXTRACT( ExtendField, '$." + field + "' ), '\"', '' ), 'null', '' ) AS '" + field + "',";
                        else
                        {
                            if (item.EffectType == "enum")
                                sql02 += $"CONCAT(`{field}`,'') AS " + field + ",";
                            else
                                sql02 += "`" + field + "`,";
                        }
                    }
                    // Only the isdeleted flag limits the detail rows; DetailIds and the sort
                    // column can narrow or order them.
                    sql02 = sql02.Trim(',') + " from " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableInfo.DetailTableName) + " where isdeleted=0 ";
                    
                    // 添加DetailIds过滤条件
                    if (!string.IsNullOrEmpty(input.DetailIds))
                    {
                        // 支持逗号分隔的多个ID
                        sql02 += " AND Id IN (" + ToIdList(input.DetailIds) + ")";
                    }
                    var px = s01.OrderBy(p => p.Sort).FirstOrDefault(p => p.WhetherOrderBy == "Y");
                    if (px != null)
                    {
                        if (px.WhetherExtendField == "Y")
                            sql02 += " order by JSON_UNQUOTE(JSON_EXTRACT(ExtendField, '$." + px.ColumnName + "'))";
                        else
                            sql02 += " order by `" + px.ColumnName + "`";
                    }
                    sql02 = SaaSHelper.FixSql(_dbProviderType, sql02);
                    SqlLog.Write("print2", sql02, JsonConvert.SerializeObject(input));
                    DataTable dt2 = Db.GetSqlRepository().SqlQuery(sql02);
                }

                // Reached whenever nothing throws, whether or not any S01 fields exist.
                return "处理完成";
            }
            catch (Exception ex)
            {
                return "Error：" + ex.Message;
            }
        }

        /// <summary>
        /// Unlike PrintData, errors here are not caught, so Oops exceptions propagate to the
        /// caller.
        /// </summary>
        [HttpPost("printBar")]
        public async Task<object> PrintBar([FromBody] DetailDynamicTableInput input)
        {
            string _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            //检查动态表单是否存在
            SysCodeInfo tableconfig = _codegen.GenerateCodeInfo(input.tid);
            if(tableconfig.codeModel==null)
                throw Oops.Oh("动态表单不存在");

            //获取当前租户
            SysTenant curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);
            // Tables whose names start with "sys_", and basic_storage in any letter case, are read
            // from the master database; all others follow the same tenant rule as PrintData.
            string dbName = 
                tableconfig.codeModel.TableName.StartsWith("sys_") ||tableconfig.codeModel.TableName.ToLower()== "basic_storage" ? 
                App.Configuration["DbSet:MasterDb"]: 
                (curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : (App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode));

            // Selects every column of the row whose id equals the request Id; only the first row
            // is used.
            DataTable dt1 = _basicPrintRep.SqlQuery("select * from "+ SaaSHelper.FixTableName(_dbProviderType,dbName, tableconfig.codeModel.TableName) + " where id=" + input.Id);
            if (dt1.Rows.Count == 0)
                throw Oops.Oh("数据不存在");
            // 将第一行数据转换为字典
            Dictionary<string, object> ret = dt1.Columns.Cast<DataColumn>().ToDictionary(
                column => column.ColumnName,
                column => dt1.Rows[0][column]
            );

            // The table name becomes PrinterCode and the tid becomes Template. Data wraps the
            // single-row dictionary in a one-element list.
            var printDto = new PrintDto();
            printDto.PrinterCode = tableconfig.codeModel.TableName;
            printDto.Template = input.tid.ToString();
            printDto.PrintUser = CurrentUserInfo.Name;
            printDto.Data = new List<object>() { ret };

            return await BarTenderPrint(printDto);
        }
        /// <summary>
        /// Builds one file descriptor per call and passes the transport's result back unchanged.
        /// </summary>
        public async Task<object> BarTenderPrint(PrintDto printDto)
        {
            var createFile = new PrintCreateFile();
            // The name joins printer code, template, user and a dash-free GUID (32 hex digits), so
            // two calls for the same record never produce the same file name.
            createFile.FileName = $"{printDto.PrinterCode}_{printDto.Template}.btw_{printDto.PrintUser}打印了1张标签_{Guid.NewGuid().ToString().Replace("-","")}.json";
            // The content is the DTO wrapped in an object with a single PrintData property,
            // serialized to JSON.
            createFile.Json = JsonConvert.SerializeObject(new { PrintData = printDto });
            // The descriptor itself is serialized again and sent with an empty first argument.
            var result = await _wmsHttp.PrintData("", JsonConvert.SerializeObject(createFile));

            return result;
        }


        /// <summary>
        /// 获取打印格式
        /// </summary>
        [HttpPost("detail")]
        public BasicPrint Get(InputBase input)
        {
            // The request Id is matched against MenuId, not against the template's own Id; null
            // comes back when the menu has no template.
            var m = _basicPrintRep.FirstOrDefault(u => u.MenuId == input.Id);
            return m;
        }

        /// <summary>
        /// 打印格式保存
        /// </summary>
        [HttpPost("update")]
        public async Task Update(EditInputBase<BasicPrint> input)
        {
            // Id 0 marks a new template: it gets a generated id and the created-by fields, and
            // TenantId is set only on insert. Any other Id is updated with the updated-by fields.
            var m = input.data;
            if (m.Id == 0)
            {
                m.Id = Yitter.IdGenerator.YitIdHelper.NextId();
                m.CreatedTime = DateTime.Now;
                m.CreatedUserId = CurrentUserInfo.UserId;
                m.CreatedUserName = CurrentUserInfo.Name;
                m.TenantId = CurrentUserInfo.TenantId;
                await _basicPrintRep.InsertAsync(m);
            }
            else
            {
                m.UpdatedTime = DateTime.Now;
                m.UpdatedUserId = CurrentUserInfo.UserId;
                m.UpdatedUserName = CurrentUserInfo.Name;
                await _basicPrintRep.UpdateAsync(m);
            }

        }

        /// <summary>
        /// Splits on commas, trims each part and keeps only parts that parse as long: "12, x,34"
        /// gives "12,34". When nothing survives it returns "0", so the IN list is never empty.
        /// </summary>
        private static string ToIdList(string ids)
        {
            var list = ids.Split(',').Select(s => s.Trim()).Where(s => long.TryParse(s, out _)).ToList();
            return list.Count == 0 ? "0" : string.Join(",", list);
        }

        /// <summary>
        /// Returns capture group 1 of the first match, searched with case-insensitive matching and
        /// with dot matching newlines; null input or no match gives an empty string.
        /// </summary>
        private static string RegexSub(string str, string zhengze)
        {
            if (str == null)
            {
                return "";
            }
            Regex reg = new Regex(zhengze, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection result = reg.Matches(str);
            if (result.Count == 0)
            {
                return "";
            }
            //获取内容：
            return result[0].Groups[1].Value;
        }
        /// <summary>
        /// Gives the text between the first begin marker and the first end marker after it, with
        /// both markers excluded. Null or empty input, or nothing between the markers, gives an
        /// empty string.
        /// </summary>
        private static string RegexSub(string str,  string begin,string end)
        {
            if (string.IsNullOrEmpty(str))
                return "";
            // Both markers are swapped for single △ and ▲ characters so the pattern can use a
            // simple negated class. An empty end marker appends ▲, which captures everything after
            // begin.
            str=str.Replace(begin, "△");
            if(end=="")
                str += "▲";
            else
                str = str.Replace(end, "▲");
            return RegexSub(str, "△([^▲]+)▲");
        }

    }

}
