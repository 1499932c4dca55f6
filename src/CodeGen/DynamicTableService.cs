/*
 * Serves a configurable form engine over HTTP. Each request names a form configuration by id, and
 * the service reads it through the code-generation config service to learn the master table, its
 * detail or sub-tables and per-field metadata. It then builds raw SQL text for inserts, updates,
 * approval, soft deletes and detail reads. Up routes saves to Add or Update, or to their V2 forms,
 * which handle several sub-tables instead of one detail table. Apart from Page, each operation
 * repeats the same preparation: pick the target database from the table name and tenant, switch to
 * the custom database context when the form asks for it, and apply the form-level notenant flag.
 * Field values pass through TurnValue to become SQL literals, statements run in list order with
 * the master row first, and reads pass through the Oracle column renaming and UTC-to-local time
 * helpers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Norlavo.SYS.Core;
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using System.Data;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Mvc;
using Norlavo.SYS.WMS.Application.SaaS;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MySqlConnector;
using System.Data.Common;
using Norlavo.SYS.Application.Service.System.SysCodeRule;
using Norlavo.SYS.WMS.Application.Service.Common.Query;
using Norlavo.SYS.Core.Entity;
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application.CodeGen;

/// <summary>
/// Exposed under api/DynamicTable as a dynamic API controller with a transient lifetime. Its fields
/// hold only injected services, so each call rebuilds its form configuration and SQL from scratch.
/// </summary>
[ApiDescriptionSettings("SaaS_error", Order = 100, Name = "动态表单服务")]
[Route("api/DynamicTable")]
public class DynamicTableService : IDynamicTableService, IDynamicApiController, ITransient
{
    /// <summary>
    /// Menu repository, read by CreateNewPids to fetch a parent menu's Pids path.
    /// </summary>
    private readonly IRepository<SysMenu> _sysMenuRep;

    /// <summary>
    /// Serial-number service that TurnValue uses when a serial-number field has no NEWLSH rule
    /// configured.
    /// </summary>
    private readonly ISysAssNumService _sysAssNumService;

    private readonly IRepository<BasicTable, SaasDbContextLocator> _basicTableRep;

    private readonly IRepository<BasicTableField, SaasDbContextLocator> _basicTableFieldRep;
    /// <summary>
    /// Tenant list source; operations look up the current tenant in Page() to choose the tenant
    /// database.
    /// </summary>
    private readonly ISysTenantService _sysTenantService;
    /// <summary>
    /// Supplies the form configuration for a form id: codeModel holds the table-level settings and
    /// codeList the per-field settings.
    /// </summary>
    private readonly ICodeGenConfigService _codegen;
    /// <summary>
    /// Generic query service that Page hands paged requests to unchanged.
    /// </summary>
    private readonly IQueryCommonService _query;
    /// <summary>
    /// Warehouse repository, read to copy the current warehouse name into the record's ExtendField.
    /// </summary>
    private readonly IRepository<BasicStorage> _basicStorageRep;
    /// <summary>
    /// Organisation repository, read to copy the current organisation name into ExtendField for
    /// group super admins.
    /// </summary>
    private readonly IRepository<SysOrg> _sysorg;
    /// <summary>
    /// Code-rule service that TurnValue uses when a field's ExtendField names a NEWLSH rule.
    /// </summary>
    private readonly ISysCodeRuleMainService CodeRuleMainService;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="sysMenuRep"></param>
    public DynamicTableService(
        IRepository<SysMenu> sysMenuRep, IRepository<BasicTable, SaasDbContextLocator> basicTableRep, ISysTenantService sysTenantService, IRepository<BasicStorage> basicStorageRep, ISysCodeRuleMainService codeRuleMainService, ISysAssNumService sysAssNumService, IRepository<BasicTableField, SaasDbContextLocator> basicTableFieldRep, ICodeGenConfigService codegen, IQueryCommonService query, IRepository<SysOrg> sysorg)
    {
        _sysMenuRep = sysMenuRep;
        _basicStorageRep = basicStorageRep;
        _sysAssNumService = sysAssNumService;
        _sysTenantService = sysTenantService;
        CodeRuleMainService = codeRuleMainService;
        _basicTableRep = basicTableRep;
        _basicTableFieldRep = basicTableFieldRep;
        _codegen = codegen;
        _query = query;
        _sysorg = sysorg;
    }

    /// <summary>
    /// 动态表单分页
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("page")]
    public async Task<PageResult> Page(SassPageInput input)
    {
        // Paging is handed whole to the query service; no form configuration or tenant database
        // selection happens here.
        return await _query.QueryAsync(input);
    }

    /// <summary>
    /// 保存动态表单
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("up")]
    [UnitOfWork(UseAmbientTransaction = true)]
    public async Task<XnRestfulResult<string>> Up(DynamicTableInput input)
    {
        // An empty id marks a new record. Any other value, even a non-numeric one, goes to the
        // update path, where it must parse as a long.
        string mainid = input.data.vGet("id");

        if (mainid == "") //新增时
        {
            // Version 2 forms carry several sub-tables in input.mx instead of the single
            // input.details list, so they use the V2 builders.
            if(input.v==2)return await Add_V2(input);
            return await Add(input);
        }
        else
        {
            if(input.v==2)return await Update_V2(input);
            return await Update(input);
        }
    }

    /// <summary>
    /// 新增动态表单数据
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<XnRestfulResult<string>> Add(DynamicTableInput input)
    {
        // Uses the current user's tenant; the overload with an explicit tenant id lets other code
        // save for a given tenant.
        return await Add(input, CurrentUserInfo.TenantId);
    }

    /// <summary>
    /// 新增动态表单数据
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [NonAction]
    public async Task<XnRestfulResult<string>> Add(DynamicTableInput input, long tenantid)
    {

        // Re-checks the version so callers that reach this overload directly still get the V2
        // builder for v == 2.
        if(input.v==2)return await Add_V2(input,tenantid);
        try
        {
            // The provider name, MySql by default, is passed to SaaSHelper so table names and
            // finished statements are rewritten for the configured database.
            var _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            // Any value other than the text 0 turns on UTC storage, which chooses UTC_TIMESTAMP()
            // instead of NOW() for the time columns.
            var timezoneEnable = (App.Configuration["TimezoneEnable"] ?? "0") != "0";
            var tableconfig = _codegen.GenerateCodeInfo(input.tid);

            // A form id with no table model stops here with the form-not-found error, which the
            // catch block below then rewraps.
            if (tableconfig.codeModel == null)
                throw Oops.Oh($"动态表单不存在");

            // notenant comes from the form's own ExtendField JSON; when it is true, inserted rows
            // get TenantId 0 instead of the caller's tenant.
            var notenant = false;
            if (!string.IsNullOrEmpty(tableconfig.codeModel.ExtendField))
            {
                var expendx = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(tableconfig.codeModel.ExtendField);
                notenant = expendx.vGet("notenant", false);
            }

            // The tenant must be in this list unless the table goes to the master database,
            // because its type and short code are read below.
            var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == tenantid);

            // The table name without any upview_ prefix chooses the database. Names starting with
            // sys_, and basic_storage, go to the master database. Public tenants go to the public
            // database, and other tenants to the SaaS prefix joined with their short code. For
            // example, upview_sys_dict becomes sys_dict and lands in the master database.
            string dbName = tableconfig.codeModel.TableName.Replace("upview_", "").StartsWith("sys_") || tableconfig.codeModel.TableName.Replace("upview_", "").ToLower() == "basic_storage" ? App.Configuration["DbSet:MasterDb"] : curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;


            // Fields are split by display area: M01 marks master-table columns and S01 the single
            // detail table of a version 1 form.
            var listmaster = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "M01");
            var listdetail = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "S01");

            var _dbRep = Db.GetSqlRepository();
            // Forms stored in the custom database use a separate repository, and their table names
            // carry no database qualifier.
            bool icus = tableconfig.codeModel.DatabaseName == "CustomDbContextLocator";
            if(icus)dbName="";

            // The request's extendField becomes the JSON written to the ExtendField column. That
            // column is included only when the JSON has at least one entry.
            var expend = input.data.vGetJson("extendField");

            // When the master table has a warehouse id column, the request's value is replaced by
            // the current user's warehouse.
            if (listmaster.Count(p => p.ColumnName.ToLower() == "basicstorageid") > 0)
            {
                input.data.vSet("basicStorageId", CurrentUserInfo.CkId);
            }

            // The warehouse name is not a real column; it is stored in ExtendField, and it is null
            // when no warehouse matches.
            if (listmaster.Count(p => p.ColumnName.ToLower() == "basicstoragename") > 0)
            {
                var CkName = _basicStorageRep.DetachedEntities.FirstOrDefault(p => p.Id == CurrentUserInfo.CkId)?.Name;
                expend.vSet("basicStorageName", CkName);
            }

            // Only group super admins get their own organisation id and name stamped on the
            // record; other users keep what the request sends.
            if (CurrentUserInfo.UserType == (int)AdminType.GroupSuperAdmin)
            {
                if (listmaster.Count(p => p.ColumnName.ToLower() == "sysorgid") > 0)
                {
                    input.data.vSet("sysOrgId", CurrentUserInfo.OrgId);
                }

                if (listmaster.Count(p => p.ColumnName.ToLower() == "sysorgname") > 0)
                {
                    var org = _sysorg.DetachedEntities.FirstOrDefault(p => p.Id == CurrentUserInfo.OrgId)?.Name;
                    expend.vSet("sysOrgName", org);
                }
            }

            // The column list and the value list are built in two separate passes over the same
            // fields. Both passes must apply the same filters in the same order, or columns and
            // values shift against each other.
            string sql1 = $"insert into " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + "(id,";
            if (expend.Count > 0)
                sql1 += "ExtendField,";

            // Only real columns (WhetherExtendField N) are written here; fields marked as extended
            // live inside the ExtendField JSON.
            foreach (var field in listmaster.Where(p => p.WhetherExtendField == "N"))
            {
                // System columns are filled further down, so they are skipped here. Wrapping the
                // name in commas makes the match whole-word and case-insensitive: Id or ISDELETED
                // match, while a column like orgid does not.
                if((",id,auditstatus,TenantId,CreatedTime,CreatedUserId,CreatedUserName,IsDeleted,UpdatedTime,UpdatedUserName,UpdatedUserId,").Contains("," + field.ColumnName + ",", StringComparison.CurrentCultureIgnoreCase)) 
                {continue;}
                // A required master field whose value reads as empty stops the save, and the
                // field's comment is named in the message.
                if (field.WhetherRequired == "Y")
                {
                    if (input.data.vGet(field.ColumnName) == "")
                        throw Oops.Oh($"主表字段：" + field.ColumnComment + "不能为空！");
                }

                sql1 += $"`{field.ColumnName}`,";
            }
            // A detail table whose name starts with view_ is treated as read-only: its rows are
            // still validated, but no insert is issued for it.
            var detailTableName = tableconfig.codeModel.DetailTableName.Replace("upview_", "");
            bool skipDetailTable = !string.IsNullOrEmpty(detailTableName) && detailTableName.StartsWith("view_", StringComparison.OrdinalIgnoreCase);
            // Detail inserts start with the foreign-key column named by DetailKey, then id, so
            // every detail row links to the new master id.
            string sql2 = $"insert into " + SaaSHelper.FixTableName(_dbProviderType, dbName, detailTableName) + "(" + tableconfig.codeModel.DetailKey + ",id,";
            foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
            {
                foreach (var row in input.details)
                {
                    // Every row is checked for every required detail field; a key missing from the
                    // row fails the same way as an empty value.
                    if (field.WhetherRequired == "Y" && (!row.ContainsKey(field.ColumnName) || row.vGet(field.ColumnName) == ""))
                    {
                        throw Oops.Oh($"明细字段：" + field.ColumnComment + "不能为空！");
                    }
                }
                sql2 += $"{field.ColumnName},";
            }

            // With approval on, a new record starts with AuditStatus 1. That value is appended
            // after the field values below.
            if (tableconfig.codeModel.IsOpenAudit) //开启流程审批时
                sql1 += "AuditStatus,";
            // These fixed tail columns line up with the tail values built at the end of the value
            // pass: tenant, creation time, creator id, creator name and the deleted flag.
            sql1 += "Tenantid,createdtime,createduserid,createdusername,isdeleted) values(";
            if (!skipDetailTable)
                sql2 += "Tenantid,createdtime,createduserid,createdusername,isdeleted) values(";

            List<string> lstsql = new List<string>();
            // One id is generated up front so the master row and every detail row can reference it
            // before any statement runs.
            long mainid = Yitter.IdGenerator.YitIdHelper.NextId();
            sql1 += mainid + ",";

            // The ExtendField value sits directly after the id value, matching its position in the
            // column list. The JSON is escaped for a MySQL string literal.
            if (expend.Count > 0)
                sql1 += "'" + MySqlHelper.EscapeString(JsonUtil.ToJson(expend)) + "',";

            foreach (var field in listmaster.Where(p => p.WhetherExtendField == "N"))
            {
                // Same skip list as the column pass, which keeps each value at the index of its
                // column.
                if((",id,auditstatus,TenantId,CreatedTime,CreatedUserId,CreatedUserName,IsDeleted,UpdatedTime,UpdatedUserName,UpdatedUserId,").Contains("," + field.ColumnName + ",", StringComparison.CurrentCultureIgnoreCase)) continue;
                var val = input.data.vGet(field.ColumnName);
                // listmaster holds only M01 fields, so TurnValue always receives the master table
                // name here; it is used to form the default serial-number key.
                string nv = await TurnValue(field, field.WhetherDisplayArea == "M01" ? tableconfig.codeModel.TableName.Replace("upview_", "") : detailTableName, val);
                // Per-field ExtendField options: unique = 1 rejects a value that already exists in
                // a live row of the master table, and orgalone = 1 narrows that check to the
                // current organisation.
                if (field.ExtendField != null)
                {
                    var fieldextend = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(field.ExtendField);
                    if (fieldextend.vGet<int>("unique", 0) == 1)
                    {
                        // The comparison uses the converted literal nv. For a string field the
                        // query ends with something like = 'A001', and for a serial-number field
                        // the generated number is what gets checked.
                        var exsql = $"select id from " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + $" where isdeleted=0 and  `{field.ColumnName}`=" + nv;
                        if (fieldextend.vGet<int>("orgalone", 0) == 1)
                            exsql += $" and sysorgid=" + CurrentUserInfo.OrgId.ToString();
                        exsql = SaaSHelper.FixSql(_dbProviderType, exsql);
                        DataTable exdt =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(exsql) : _dbRep.SqlQuery(exsql);
                        // Any matching row aborts the save. The probe query is logged with the
                        // request before the duplicate error is raised.
                        if (exdt.Rows.Count > 0)
                        {
                            SqlLog.Write("exsql", exsql, JsonConvert.SerializeObject(input));
                            throw Oops.Oh($"字段：" + field.ColumnComment + "的值：" + val + "已存在！");
                        }
                    }
                }
                sql1 += nv + ",";
            }

            // Placed after the field values and before the tail, the same position the AuditStatus
            // column holds in the column list.
            if (tableconfig.codeModel.IsOpenAudit) //开启流程审批时
                sql1 += "1,";

            // Tail values are the tenant id (or 0 for notenant forms), the database clock, the
            // user id as a quoted string, the user name bound as the @username parameter, and
            // isdeleted 0.
            sql1 += $"" + (notenant ? 0 : tenantid) + $"," + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),'" + CurrentUserInfo.UserId.ToString() + "',@username,0)";
            lstsql.Add(sql1);
            // Each detail row gets its own new id. The prebuilt header in sql2 is reused, and only
            // the values are appended per row.
            if (!skipDetailTable)
            {
                foreach (var row in input.details)
                {
                    var mxid = Yitter.IdGenerator.YitIdHelper.NextId();
                    var sql22 = sql2 + mainid + "," + mxid + ",";
                    bool imxexpend = row.ContainsKey("ExtendField");
                    // When a row carries ExtendField, the column name is spliced in right after id
                    // and its normalised JSON right after the row id, which keeps both lists in
                    // step. A header key,id,a becomes key,id,ExtendField,a, with values master id,
                    // row id, json, a.
                    if (imxexpend) sql22 = sql22.Replace(",id,", ",id,ExtendField,") + "'" + MySqlHelper.EscapeString(CheckJsonString(row["ExtendField"], "{}")) + "',";

                    foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
                    {
                        var val = row.vGet(field.ColumnName);
                        // Detail values use the detail table name for the default serial-number
                        // key, since every field in this loop is in area S01.
                        sql22 += await TurnValue(field, field.WhetherDisplayArea == "M01" ? tableconfig.codeModel.TableName.Replace("upview_", "") : tableconfig.codeModel.DetailTableName.Replace("upview_", ""), val) + ",";
                    }
                    sql22 += $"" + (notenant ? 0 : tenantid) + $"," + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),'" + CurrentUserInfo.UserId.ToString() + "',@username,0)";
                    lstsql.Add(sql22);
                }
            }


            // Statements run in list order, master row first and then details. Each is rewritten
            // for the provider and logged before it runs; when called through Up they share the
            // unit of work declared there.
            foreach (var sqlx in lstsql)
            {
                var sql = SaaSHelper.FixSql(_dbProviderType, sqlx);
                SqlLog.Write("add", sql, JsonConvert.SerializeObject(input));

                if (icus)
                    await Db.GetSqlRepository<CustomDbContextLocator>().SqlQueryAsync(sql, new { username = CurrentUserInfo.Name });
                else
                    await _dbRep.SqlNonQueryAsync(sql, new { username = CurrentUserInfo.Name });
            }

            // The new master id is returned as a string so callers can reload the record.
            var result = new XnRestfulResult<string>()
            {
                Success = true,
                Message = "新增成功",
                Data = mainid.ToString(),
            };
            return result;
        }
        catch (Exception ex)
        {
            // Every failure, including the validation errors above, is rethrown as a new friendly
            // exception whose message carries the operation-failed prefix.
            throw Oops.Oh("操作失败：" + ex.Message);
        }
    }

    /// <summary>
    /// 新增动态表单数据v2
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<XnRestfulResult<string>> Add_V2(DynamicTableInput input)
    {
        // Same tenant default as Add; this public overload is what a direct call reaches.
        return await Add_V2(input, CurrentUserInfo.TenantId);
    }

    /// <summary>
    /// 新增动态表单数据v2
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private async Task<XnRestfulResult<string>> Add_V2(DynamicTableInput input, long tenantid)
    {
        // The master row is handled with the same steps as Add. Only the detail part differs,
        // iterating the sub-tables listed in the form's SubItem.
        try
        {
            var _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            var timezoneEnable = (App.Configuration["TimezoneEnable"] ?? "0") != "0";
            var tableconfig = _codegen.GenerateCodeInfo(input.tid);

            if (tableconfig.codeModel == null)
                throw Oops.Oh($"动态表单不存在");

            var notenant = false;
            if (!string.IsNullOrEmpty(tableconfig.codeModel.ExtendField))
            {
                var expendx = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(tableconfig.codeModel.ExtendField);
                notenant = expendx.vGet("notenant", false);
            }

            var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == tenantid);

            string dbName = tableconfig.codeModel.TableName.Replace("upview_", "").StartsWith("sys_") || tableconfig.codeModel.TableName.Replace("upview_", "").ToLower() == "basic_storage" ? App.Configuration["DbSet:MasterDb"] : curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;


            // Master fields only here; each sub-table picks its own display area inside the loop
            // below.
            var listmaster = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "M01");


            var _dbRep = Db.GetSqlRepository();
            bool icus = tableconfig.codeModel.DatabaseName == "CustomDbContextLocator";
            if(icus)dbName="";

            var expend = input.data.vGetJson("extendField");

            if (listmaster.Count(p => p.ColumnName.ToLower() == "basicstorageid") > 0)
            {
                input.data.vSet("basicStorageId", CurrentUserInfo.CkId);
            }

            if (listmaster.Count(p => p.ColumnName.ToLower() == "basicstoragename") > 0)
            {
                var CkName = _basicStorageRep.DetachedEntities.FirstOrDefault(p => p.Id == CurrentUserInfo.CkId)?.Name;
                expend.vSet("basicStorageName", CkName);
            }

            if (CurrentUserInfo.UserType == (int)AdminType.GroupSuperAdmin)
            {
                if (listmaster.Count(p => p.ColumnName.ToLower() == "sysorgid") > 0)
                {
                    input.data.vSet("sysOrgId", CurrentUserInfo.OrgId);
                }

                if (listmaster.Count(p => p.ColumnName.ToLower() == "sysorgname") > 0)
                {
                    var org = _sysorg.DetachedEntities.FirstOrDefault(p => p.Id == CurrentUserInfo.OrgId)?.Name;
                    expend.vSet("sysOrgName", org);
                }
            }

            // As in Add, the column pass and the value pass over listmaster must keep the same
            // filters and order.
            string sql1 = $"insert into " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + "(id,";
            if (expend.Count > 0)
                sql1 += "ExtendField,";

            foreach (var field in listmaster.Where(p => p.WhetherExtendField == "N"))
            {
                if((",id,auditstatus,TenantId,CreatedTime,CreatedUserId,CreatedUserName,IsDeleted,UpdatedTime,UpdatedUserName,UpdatedUserId,").Contains("," + field.ColumnName + ",", StringComparison.CurrentCultureIgnoreCase)) 
                {continue;}
                if (field.WhetherRequired == "Y")
                {
                    if (input.data.vGet(field.ColumnName) == "")
                        throw Oops.Oh($"主表字段：" + field.ColumnComment + "不能为空！");
                }

                sql1 += $"`{field.ColumnName}`,";
            }

            if (tableconfig.codeModel.IsOpenAudit) //开启流程审批时
                sql1 += "AuditStatus,";
            sql1 += "Tenantid,createdtime,createduserid,createdusername,isdeleted) values(";

            List<string> lstsql = new List<string>();
            long mainid = Yitter.IdGenerator.YitIdHelper.NextId();
            sql1 += mainid + ",";

            if (expend.Count > 0)
                sql1 += "'" + MySqlHelper.EscapeString(JsonUtil.ToJson(expend)) + "',";


            foreach (var field in listmaster.Where(p => p.WhetherExtendField == "N"))
            {
                if((",id,auditstatus,TenantId,CreatedTime,CreatedUserId,CreatedUserName,IsDeleted,UpdatedTime,UpdatedUserName,UpdatedUserId,").Contains("," + field.ColumnName + ",", StringComparison.CurrentCultureIgnoreCase)) continue;
                var val = input.data.vGet(field.ColumnName);
                // Only master fields are in this loop, so the master table name is passed
                // directly.
                string nv = await TurnValue(field, tableconfig.codeModel.TableName.Replace("upview_", ""), val);
                if (field.ExtendField != null)
                {
                    var fieldextend = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(field.ExtendField);
                    if (fieldextend.vGet<int>("unique", 0) == 1)
                    {
                        // Unlike Add, the column name is not backtick-quoted in this probe; the
                        // query still passes through FixSql before it runs.
                        var exsql = $"select id from " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + $" where isdeleted=0 and  {field.ColumnName}=" + nv;
                        if (fieldextend.vGet<int>("orgalone", 0) == 1)
                            exsql += $" and sysorgid=" + CurrentUserInfo.OrgId.ToString();
                        exsql=SaaSHelper.FixSql(_dbProviderType, exsql);
                        DataTable exdt =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(exsql): _dbRep.SqlQuery(exsql);
                        if (exdt.Rows.Count > 0)
                        {
                            SqlLog.Write("exsql", exsql, JsonConvert.SerializeObject(input));
                            throw Oops.Oh($"字段：" + field.ColumnComment + "的值：" + val + "已存在！");
                        }
                    }
                }
                sql1 += nv + ",";
            }

            if (tableconfig.codeModel.IsOpenAudit) //开启流程审批时
                sql1 += "1,";

            sql1 += $"" + (notenant ? 0 : tenantid) + $"," + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),'" + CurrentUserInfo.UserId.ToString() + "',@username,0)";
            lstsql.Add(sql1);

            // SubItem is a JSON list of sub-table descriptors; an empty or missing value yields an
            // empty list and no detail inserts.
            var lstsub = JsonConvert.DeserializeObject<List<SubTabs>>(string.IsNullOrEmpty(tableconfig.codeModel.SubItem)?"[]":tableconfig.codeModel.SubItem);
            if(lstsub.Count>0)
            {
                // The first sub-table always takes its table name and key from the form's
                // DetailTableName and DetailKey, whatever its SubItem entry says.
                lstsub[0].TableName=tableconfig.codeModel.DetailTableName.Replace("upview_", "");
                lstsub[0].TableKey=tableconfig.codeModel.DetailKey;
            }

            // Sub-table s pairs with the row list input.mx[s], so input.mx needs at least as many
            // lists as there are sub-tables.
            for(int s=0;s<lstsub.Count;s++)
            {
                var subTableName=lstsub[s].TableName.Replace("upview_", "");
                // A view_ sub-table is skipped with continue, which keeps s and the index into
                // input.mx aligned for the sub-tables that follow.
                if(subTableName.StartsWith("view_", StringComparison.OrdinalIgnoreCase))continue;
                // The area code is S0 followed by s + 1: s = 0 reads S01 and s = 1 reads S02.
                // Because this is plain concatenation, a tenth sub-table (s = 9) looks for S010.
                var listdetail = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "S0"+(s+1));
                string sql2 = $"insert into " + SaaSHelper.FixTableName(_dbProviderType, dbName, subTableName) + "(" + lstsub[s].TableKey + ",id,";
                foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
                {
                    // Unlike Add, system columns are filtered out of sub-table fields too, in both
                    // the header pass and the value pass, so the two stay aligned.
                    if((",id,auditstatus,TenantId,CreatedTime,CreatedUserId,CreatedUserName,IsDeleted,UpdatedTime,UpdatedUserName,UpdatedUserId,").Contains("," + field.ColumnName + ",", StringComparison.CurrentCultureIgnoreCase)) continue;
                    foreach (var row in input.mx[s])
                    {
                        if (field.WhetherRequired == "Y" && (!row.ContainsKey(field.ColumnName) || row.vGet(field.ColumnName) == ""))
                        {
                            // The error names the sub-table through its ColumsKeyName label.
                            throw Oops.Oh($""+lstsub[s].ColumsKeyName+"中的字段：" + field.ColumnComment + "不能为空！");
                        }
                    }
                    sql2 += $"{field.ColumnName},";
                }
                // The tail columns are appended unconditionally here, since view_ sub-tables were
                // already skipped above.
                sql2 += "Tenantid,createdtime,createduserid,createdusername,isdeleted) values(";
                foreach (var row in input.mx[s])
                {
                    var mxid = Yitter.IdGenerator.YitIdHelper.NextId();
                    var sql22 = sql2 + mainid + "," + mxid + ",";
                    bool imxexpend = row.ContainsKey("ExtendField");
                    // ExtendField is spliced in as in Add: the column follows id, and its JSON
                    // follows the row id.
                    if (imxexpend) sql22 = sql22.Replace(",id,", ",id,ExtendField,") + "'" + MySqlHelper.EscapeString(CheckJsonString(row["ExtendField"], "{}")) + "',";

                    foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
                    {
                        if((",id,auditstatus,TenantId,CreatedTime,CreatedUserId,CreatedUserName,IsDeleted,UpdatedTime,UpdatedUserName,UpdatedUserId,").Contains("," + field.ColumnName + ",", StringComparison.CurrentCultureIgnoreCase)) continue;
                        var val = row.vGet(field.ColumnName);
                        sql22 += await TurnValue(field,subTableName, val) + ",";
                    }
                    sql22 += $"" + (notenant ? 0 : tenantid) + $"," + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),'" + CurrentUserInfo.UserId.ToString() + "',@username,0)";
                    lstsql.Add(sql22);
                }
            }

            // Master row first, then each sub-table's rows in sub-table order.
            foreach (var sqlx in lstsql)
            {
                var sql = SaaSHelper.FixSql(_dbProviderType, sqlx);
                SqlLog.Write("add", sql, JsonConvert.SerializeObject(input));

                if (icus)
                    await Db.GetSqlRepository<CustomDbContextLocator>().SqlQueryAsync(sql, new { username = CurrentUserInfo.Name });
                else
                    await _dbRep.SqlNonQueryAsync(sql, new { username = CurrentUserInfo.Name });
            }

            var result = new XnRestfulResult<string>()
            {
                Success = true,
                Message = "新增成功",
                Data = mainid.ToString(),
            };
            return result;
        }
        catch (Exception ex)
        {
            throw Oops.Oh("操作失败：" + ex.Message);
        }
    }

    /// <summary>
    /// 更新动态表单
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<XnRestfulResult<string>> Update(DynamicTableInput input)
    {
        // Defaults to the caller's tenant, like Add.
        return await Update(input, CurrentUserInfo.TenantId);
    }

    /// <summary>
    /// 更新动态表单数据
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [NonAction]
    public async Task<XnRestfulResult<string>> Update(DynamicTableInput input, long tenantid)
    {
        // Version 2 forms go to Update_V2.
        if(input.v==2)return await Update_V2(input,tenantid);
        try
        {
            var _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            var timezoneEnable = (App.Configuration["TimezoneEnable"] ?? "0") != "0";
            string mainid = input.data.vGet("id");

            var tableconfig = _codegen.GenerateCodeInfo(input.tid);

            // An update needs an existing id, so an empty one is rejected with the not-found
            // error.
            if (mainid == "") //新增时
                throw Oops.Oh($"数据不存在");

            // The id must parse as a long and is then rebuilt from the parsed number, so only a
            // plain integer reaches the SQL text; 0042 becomes 42.
            if (!long.TryParse(mainid, out var mainidValue))
                throw Oops.Oh($"数据不存在");
            mainid = mainidValue.ToString();

            if (tableconfig.codeModel == null)
                throw Oops.Oh($"动态表单不存在");

            var notenant = false;
            if (!string.IsNullOrEmpty(tableconfig.codeModel.ExtendField))
            {
                var expendx = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(tableconfig.codeModel.ExtendField);
                notenant = expendx.vGet("notenant", false);
            }

            var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == tenantid);

            string dbName = tableconfig.codeModel.TableName.Replace("upview_", "").StartsWith("sys_") || tableconfig.codeModel.TableName.Replace("upview_", "").ToLower()=="basic_storage" ? App.Configuration["DbSet:MasterDb"] : curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;

            // ismx is true whenever a detail table is configured, even a view_ one, so the
            // existing detail rows are still loaded below.
            var ismx = !string.IsNullOrEmpty(tableconfig.codeModel.DetailTableName.Replace("upview_", ""));
            var detailTableName = tableconfig.codeModel.DetailTableName.Replace("upview_", "");
            bool skipDetailTable = !string.IsNullOrEmpty(detailTableName) && detailTableName.StartsWith("view_", StringComparison.OrdinalIgnoreCase);
            var listmaster = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "M01");
            var listdetail = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "S01");
            // Required master fields are checked before any SQL is built. This check does not
            // apply the system-column skip list that the later update pass uses.
            foreach (var field in listmaster.Where(p => p.WhetherExtendField == "N"))
            {
                if (field.WhetherRequired == "Y")
                {
                    if (input.data.vGet(field.ColumnName) == "")
                        throw Oops.Oh($"主表字段：" + field.ColumnComment + "不能为空！");
                }

            }

            var _dbRep = Db.GetSqlRepository();
            bool icus = tableconfig.codeModel.DatabaseName == "CustomDbContextLocator";
            if(icus)dbName="";
            // The insert header is prepared once and used only for detail rows that are new.
            string sql2 = $"insert into " + SaaSHelper.FixTableName(_dbProviderType, dbName, detailTableName ?? "") + "(" + tableconfig.codeModel.DetailKey + ",id,";
            foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
            {
                foreach (var row in input.details)
                {
                    if (field.WhetherRequired == "Y" && row.vGet(field.ColumnName) == "")
                    {
                        throw Oops.Oh($"明细字段：" + field.ColumnComment + "不能为空！");
                    }
                }
                sql2 += $"{field.ColumnName},";
            }
            sql2 += "Tenantid,createdtime,createduserid,createdusername,isdeleted) values(";
            List<string> lstsql = new List<string>();
            // lst2 holds the live detail rows stored for this master. Each matched request row
            // flags its entry, and entries left unflagged are soft-deleted at the end.
            List<BasicEntity> lst2 = new List<BasicEntity>();
            if (ismx)
            {
                // Only rows with isdeleted 0 are loaded, so a request row pointing at an already
                // deleted id is treated as new.
                var sql22 = "select * from " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.DetailTableName.Replace("upview_", "")) + $" where isdeleted=0 and " + tableconfig.codeModel.DetailKey + "=" + mainid;
                DataTable dt2 =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(sql22): _dbRep.SqlQuery(sql22);
                lst2 = ModelConvertHelper<BasicEntity>.ConvertToModel(dt2);
            }

            string sql1 = $"update " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + $" set ";
            // When the request sends ExtendField, the stored JSON is read first and the new object
            // is merged into it with JObject.Merge. Keys absent from the request keep their stored
            // values. The master row must exist, since Rows[0] is read.
            if(input.data.ContainsKey("ExtendField"))
            {
                var sql11 = "select * from " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + $" where id=" + mainid;
                DataTable dt1 =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(sql11): _dbRep.SqlQuery(sql11);
                JObject jsonold=JObject.Parse(CheckJsonString(dt1.Rows[0]["ExtendField"],"{}"));
                JObject jsonnew=JObject.Parse(CheckJsonString(input.data["ExtendField"],"{}"));
                // An empty object merges nothing, but the column is still rewritten with the
                // stored content.
                if(jsonnew.HasValues)jsonold.Merge(jsonnew);
                sql1+="ExtendField='"+MySqlHelper.EscapeString(jsonold.ToString(Formatting.None))+"',";
            }

            foreach (var field in listmaster.Where(p => p.WhetherExtendField == "N"))
            {
                if((",id,auditstatus,TenantId,CreatedTime,CreatedUserId,CreatedUserName,IsDeleted,UpdatedTime,UpdatedUserName,UpdatedUserId,").Contains("," + field.ColumnName + ",", StringComparison.CurrentCultureIgnoreCase)) 
                {continue;}
                // Fields not marked for table update are skipped, unless they are foreign keys or
                // their column name contains an underscore.
                if(field.WhetherUpdateTable=="N" && field.EffectType!="fk" && !field.ColumnName.Contains("_"))
                {
                    continue;
                }
                // Only columns present in the request are set, so a partial payload leaves the
                // other columns as they are.
                if(!input.data.ContainsKey(field.ColumnName))
                {
                    continue;
                }
                var val = input.data.vGet(field.ColumnName);
                // An empty serial-number field is left untouched here, so an update does not
                // generate a new number.
                if(val=="" && field.EffectType=="lsh")
                {
                    continue;
                }
                sql1 += $"`{field.ColumnName}`=" + await TurnValue(field, field.WhetherDisplayArea == "M01" ? tableconfig.codeModel.TableName.Replace("upview_", "") : tableconfig.codeModel.DetailTableName.Replace("upview_", ""), val) + ",";
            }
            
            // The update audit columns are always set, and the statement is limited to this master
            // id.
            sql1 += $"updatedtime=" + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),updateduserid='" + CurrentUserInfo.UserId.ToString() + "',updatedusername=@username where id=" + mainid;
            lstsql.Add(sql1);
            // With a view_ detail table no detail statements are built, and stored rows are
            // neither updated nor soft-deleted.
            if (!skipDetailTable)
            {
                foreach (var row in input.details)
                {
                    var sql3 = $"update " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.DetailTableName.Replace("upview_", "")) + $" set ";
                    // The row id decides insert versus update: 0, missing, or not among the loaded
                    // live rows means a new row with a fresh id. With stored rows 11, 12, 13 and
                    // request rows with ids 11 and 0, row 11 is updated, one row is inserted, and
                    // rows 12 and 13 are soft-deleted.
                    var mxid = row.vGet<long>("id");
                    int ix = lst2.FindIndex(p => p.Id == mxid);
                    if (mxid == 0 || ix == -1)
                    {
                        mxid = Yitter.IdGenerator.YitIdHelper.NextId();
                        var sql22 = sql2 + mainid + "," + mxid + ",";
                        if (row.ContainsKey("ExtendField"))
                        {
                            sql22 = sql22.Replace(",id,", ",id,ExtendField,") + "'" + MySqlHelper.EscapeString(CheckJsonString(row["ExtendField"], "{}")) + "',";
                        }

                        foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
                        {
                            var val = row.vGet(field.ColumnName);
                            sql22 += await TurnValue(field, field.WhetherDisplayArea == "M01" ? tableconfig.codeModel.TableName.Replace("upview_", "") : tableconfig.codeModel.DetailTableName.Replace("upview_", ""), val) + ",";

                        }
                        sql22 += $"" + (notenant ? 0 : tenantid) + $"," + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),'" + CurrentUserInfo.UserId.ToString() + "',@username,0)";
                        lstsql.Add(sql22);
                    }
                    else
                    {
                        // Flagging the loaded row keeps it out of the soft-delete pass.
                        lst2[ix].IsUpdated = true;
                        foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
                        {
                            // Only fields present in the row are set, matching the partial-update
                            // rule for the master row.
                            if(!row.ContainsKey(field.ColumnName))
                            {
                                continue;
                            }
                            var val = row.vGet(field.ColumnName);
                            sql3 += $"`{field.ColumnName}`=" + await TurnValue(field, field.WhetherDisplayArea == "M01" ? tableconfig.codeModel.TableName.Replace("upview_", "") : tableconfig.codeModel.DetailTableName.Replace("upview_", ""), val) + ",";
                        }
                        // Detail ExtendField is merged into the stored JSON the same way as the
                        // master's, so the detail row must exist.
                        if(row.ContainsKey("ExtendField"))
                        {
                            var sql33 = "select * from " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.DetailTableName.Replace("upview_", "")) + $" where id=" + mxid;
                            DataTable dt2 =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(sql33): _dbRep.SqlQuery(sql33);
                            JObject jsonold=JObject.Parse(CheckJsonString(dt2.Rows[0]["ExtendField"],"{}"));
                            JObject jsonnew=JObject.Parse(CheckJsonString(row["ExtendField"],"{}"));
                            if(jsonnew.HasValues)jsonold.Merge(jsonnew);
                            sql3+="ExtendField='"+MySqlHelper.EscapeString(jsonold.ToString(Formatting.None))+"',";
                        }
                        sql3 += $"updatedtime=" + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),updateduserid='" + CurrentUserInfo.UserId.ToString() + "',updatedusername=@username where id=" + mxid;
                        lstsql.Add(sql3);
                    }
                }
                // Rows that were stored before the save but are missing from the request are
                // soft-deleted by setting isdeleted to 1.
                foreach(var r in lst2.Where(p=>p.IsUpdated==false))
                {
                    lstsql.Add("update "+SaaSHelper.FixTableName(_dbProviderType,dbName,detailTableName)+" set isdeleted=1 where id="+r.Id);
                }

            }

            // These statements run synchronously, one after another, in list order.
            foreach (var sqlx in lstsql)
            {
                var sql = SaaSHelper.FixSql(_dbProviderType, sqlx);
                SqlLog.Write("edit", sql, JsonConvert.SerializeObject(input));
                if (icus)
                    Db.GetSqlRepository<CustomDbContextLocator>().SqlNonQuery(sql, new { username = CurrentUserInfo.Name });
                else
                    _dbRep.SqlNonQuery(sql, new { username = CurrentUserInfo.Name });
            }

            var result = new XnRestfulResult<string>()
            {
                Success = true,
                Message = "更新成功",
                Data = mainid,
            };
            return result;


        }
        catch (Exception ex)
        {
            throw Oops.Oh("操作失败：" + ex.Message);
        }

    }

    /// <summary>
    /// 更新动态表单数据，v2
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<XnRestfulResult<string>> Update_V2(DynamicTableInput input)
    {
        // Defaults to the caller's tenant, like Update.
        return await Update_V2(input, CurrentUserInfo.TenantId);
    }

    /// <summary>
    /// 更新动态表单数据，v2
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private async Task<XnRestfulResult<string>> Update_V2(DynamicTableInput input, long tenantid)
    {
        try
        {
            var timezoneEnable = (App.Configuration["TimezoneEnable"] ?? "0") != "0";
            string mainid = input.data.vGet("id");

            var tableconfig = _codegen.GenerateCodeInfo(input.tid);

            if (mainid == "") //新增时
                throw Oops.Oh($"数据不存在");

            if (!long.TryParse(mainid, out var mainidValue))
                throw Oops.Oh($"数据不存在");
            mainid = mainidValue.ToString();

            if (tableconfig.codeModel == null)
                throw Oops.Oh($"动态表单不存在");

            var notenant = false;
            if (!string.IsNullOrEmpty(tableconfig.codeModel.ExtendField))
            {
                var expendx = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(tableconfig.codeModel.ExtendField);
                notenant = expendx.vGet("notenant", false);
            }

            var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == tenantid);

            string dbName = tableconfig.codeModel.TableName.Replace("upview_", "").StartsWith("sys_") || tableconfig.codeModel.TableName.Replace("upview_", "").ToLower()=="basic_storage" ? App.Configuration["DbSet:MasterDb"] : curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;
            var _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";

            // The sub-table list is built as in Add_V2, with the first entry taken from
            // DetailTableName and DetailKey.
            var lstsub = JsonConvert.DeserializeObject<List<SubTabs>>(string.IsNullOrEmpty(tableconfig.codeModel.SubItem)?"[]":tableconfig.codeModel.SubItem);
            if(lstsub.Count>0)
            {
                lstsub[0].TableName=tableconfig.codeModel.DetailTableName.Replace("upview_", "");
                lstsub[0].TableKey=tableconfig.codeModel.DetailKey;
            }
            
            var listmaster = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "M01");
            foreach (var field in listmaster.Where(p => p.WhetherExtendField == "N"))
            {
                if (field.WhetherRequired == "Y")
                {
                    if (input.data.vGet(field.ColumnName) == "")
                        throw Oops.Oh($"主表字段：" + field.ColumnComment + "不能为空！");
                }

            }

            var _dbRep = Db.GetSqlRepository();
            bool icus = tableconfig.codeModel.DatabaseName == "CustomDbContextLocator";
            if(icus)dbName="";

            List<string> lstsql = new List<string>();
            string sql1 = $"update " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + $" set ";
            if(input.data.ContainsKey("ExtendField"))
            {
                // Only the ExtendField column is read for the merge, and this query passes through
                // FixSql like the other statements.
                var sql11 = "select `ExtendField` from " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + $" where `id`=" + mainid;
                sql11=SaaSHelper.FixSql(_dbProviderType, sql11);
                DataTable dt1 =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(sql11): _dbRep.SqlQuery(sql11);
                JObject jsonold=JObject.Parse(CheckJsonString(dt1.Rows[0]["ExtendField"],"{}"));
                JObject jsonnew=JObject.Parse(CheckJsonString(input.data["ExtendField"],"{}"));
                if(jsonnew.HasValues)jsonold.Merge(jsonnew);
                sql1+="`ExtendField`='"+MySqlHelper.EscapeString(jsonold.ToString(Formatting.None))+"',";
            }

            foreach (var field in listmaster.Where(p => p.WhetherExtendField == "N"))
            {
                if((",id,auditstatus,TenantId,CreatedTime,CreatedUserId,CreatedUserName,IsDeleted,UpdatedTime,UpdatedUserName,UpdatedUserId,").Contains("," + field.ColumnName + ",", StringComparison.CurrentCultureIgnoreCase)) 
                {continue;}
                // A configured ExtendField column is skipped when the request sends ExtendField.
                // The merged JSON has already been set above, and a second assignment would repeat
                // the column.
                if(field.ColumnName.ToLower()=="extendfield" && input.data.ContainsKey("ExtendField"))
                {
                    continue;
                }
                // Same rule as in Update: fields not marked for update are skipped unless they are
                // foreign keys or their column name contains an underscore.
                if(field.WhetherUpdateTable=="N"  && field.EffectType!="fk" && !field.ColumnName.Contains("_"))
                {
                    continue;
                }
                if(!input.data.ContainsKey(field.ColumnName))
                {
                    continue;
                }
                var val = input.data.vGet(field.ColumnName);
                // Unlike Update, an empty serial-number field is not skipped here, so TurnValue
                // generates a new number for it.
                sql1 += $"`{field.ColumnName}`=" + await TurnValue(field, field.WhetherDisplayArea == "M01" ? tableconfig.codeModel.TableName.Replace("upview_", "") : tableconfig.codeModel.DetailTableName.Replace("upview_", ""), val) + ",";
            }
            
            sql1 += $"updatedtime=" + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),updateduserid='" + CurrentUserInfo.UserId.ToString() + "',updatedusername=@username where id=" + mainid;
            lstsql.Add(sql1);

            // Each sub-table is reconciled on its own: load its live rows, insert new rows, update
            // matched rows and soft-delete the rest.
            for(int s=0;s<lstsub.Count;s++)
            {

                var subTableName=lstsub[s].TableName.Replace("upview_", "");
                if(subTableName.StartsWith("view_", StringComparison.OrdinalIgnoreCase))continue;

                // For a sub-table, TableKey is the column that points back to the master id.
                string sql2 = $"insert into " + SaaSHelper.FixTableName(_dbProviderType, dbName, subTableName ?? "") + "(" + lstsub[s].TableKey + ",id,";
                var listdetail = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "S0"+(s+1));
                foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
                {
                    foreach (var row in input.mx[s])
                    {
                        if (field.WhetherRequired == "Y" && row.vGet(field.ColumnName) == "")
                        {
                            throw Oops.Oh(lstsub[s].ColumsKeyName+"中的字段：" + field.ColumnComment + "不能为空！");
                        }
                    }
                    sql2 += $"{field.ColumnName},";
                }
                sql2 += "Tenantid,createdtime,createduserid,createdusername,isdeleted) values(";

                List<BasicEntity> lst2 = new List<BasicEntity>();

                // Live rows of this sub-table for the master id are loaded fresh for each
                // sub-table, so matching never crosses tables.
                var sql22 = "select * from " + SaaSHelper.FixTableName(_dbProviderType, dbName, subTableName) + $" where isdeleted=0 and " + lstsub[s].TableKey + "=" + mainid;
                DataTable dt2 =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(sql22): _dbRep.SqlQuery(sql22);
                lst2 = ModelConvertHelper<BasicEntity>.ConvertToModel(dt2);
                
                foreach (var row in input.mx[s])
                {
                    var sql3 = $"update " + SaaSHelper.FixTableName(_dbProviderType, dbName, subTableName) + $" set ";
                    var mxid = row.vGet<long>("id");
                    int ix = lst2.FindIndex(p => p.Id == mxid);
                    // Insert-or-update follows the same rule as in Update: an id of 0, or an id
                    // not among this sub-table's live rows, gets a fresh id and an insert.
                    if (mxid == 0 || ix == -1)
                    {
                        mxid = Yitter.IdGenerator.YitIdHelper.NextId();
                        var sqlx2 = sql2 + mainid + "," + mxid + ",";
                        if (row.ContainsKey("ExtendField"))
                        {
                            sqlx2 = sqlx2.Replace(",id,", ",id,ExtendField,") + "'" + MySqlHelper.EscapeString(CheckJsonString(row["ExtendField"], "{}")) + "',";
                        }

                        foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
                        {
                            var val = row.vGet(field.ColumnName);
                            sqlx2 += await TurnValue(field, subTableName, val) + ",";

                        }
                        sqlx2 += $"" + (notenant ? 0 : tenantid) + $"," + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),'" + CurrentUserInfo.UserId.ToString() + "',@username,0)";
                        lstsql.Add(sqlx2);
                    }
                    else
                    {
                        // Flagging the row keeps it out of the soft-delete pass for this
                        // sub-table.
                        lst2[ix].IsUpdated = true;
                        foreach (var field in listdetail.Where(p => p.WhetherExtendField == "N"))
                        {
                            if(!row.ContainsKey(field.ColumnName))
                            {
                                continue;
                            }
                            var val = row.vGet(field.ColumnName);
                            sql3 += $"{field.ColumnName}=" + await TurnValue(field, subTableName, (val??"").ToString()) + ",";
                        }
                        if(row.ContainsKey("ExtendField"))
                        {
                            var sql33 = "select * from " + SaaSHelper.FixTableName(_dbProviderType, dbName, subTableName) + $" where id=" + mxid;
                            DataTable dt2x =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(sql33): _dbRep.SqlQuery(sql33);
                            JObject jsonold=JObject.Parse(CheckJsonString(dt2x.Rows[0]["ExtendField"],"{}"));
                            JObject jsonnew=JObject.Parse(CheckJsonString(row["ExtendField"],"{}"));
                            if(jsonnew.HasValues)jsonold.Merge(jsonnew);
                            sql3+="ExtendField='"+MySqlHelper.EscapeString(jsonold.ToString(Formatting.None))+"',";
                        }
                        sql3 += $"updatedtime=" + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),updateduserid='" + CurrentUserInfo.UserId.ToString() + "',updatedusername=@username where id=" + mxid;
                        lstsql.Add(sql3);
                    }
                }
                // Live rows of this sub-table that the request did not mention are soft-deleted.
                foreach(var r in lst2.Where(p=>p.IsUpdated==false))
                {
                    lstsql.Add("update "+SaaSHelper.FixTableName(_dbProviderType,dbName,subTableName)+" set isdeleted=1 where id="+r.Id);
                }
            }

            foreach (var sqlx in lstsql)
            {
                var sql = SaaSHelper.FixSql(_dbProviderType, sqlx);
                SqlLog.Write("edit", sql, JsonConvert.SerializeObject(input));
                if (icus)
                    Db.GetSqlRepository<CustomDbContextLocator>().SqlNonQuery(sql, new { username = CurrentUserInfo.Name });
                else
                    _dbRep.SqlNonQuery(sql, new { username = CurrentUserInfo.Name });
            }

            var result = new XnRestfulResult<string>()
            {
                Success = true,
                Message = "更新成功",
                Data = mainid,
            };
            return result;


        }
        catch (Exception ex)
        {
            throw Oops.Oh("操作失败：" + ex.Message);
        }

    }

    /// <summary>
    /// 动态表单审批
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("Audit")]
    [UnitOfWork(UseAmbientTransaction = true)]
    public async Task Audit(BaseAuditModel input)
    {

        // Uses the caller's tenant; the NonAction overload takes an explicit one.
        await Audit(input, CurrentUserInfo.TenantId);
    }

    /// <summary>
    /// 动态表单审批
    /// </summary>
    /// <param name="input"></param>
    [NonAction]
    public async Task Audit(BaseAuditModel input, long tenantid)
    {
        // A null or empty Ids array falls back to the single Id, so batch and single approval
        // share one statement builder.
        if (input.Ids == null || input.Ids.Length == 0)
        {
            input.Ids = new long[1];
            input.Ids[0] = input.Id;
        }

        var _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
        var timezoneEnable = (App.Configuration["TimezoneEnable"] ?? "0") != "0";
        // tid is nullable here and must be set, because Value is read directly.
        var tableconfig = _codegen.GenerateCodeInfo(input.tid.Value);
        if (tableconfig.codeModel == null)
            throw Oops.Oh($"动态表单不存在");

        var notenant = false;
        if (!string.IsNullOrEmpty(tableconfig.codeModel.ExtendField))
        {
            var expendx = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(tableconfig.codeModel.ExtendField);
            notenant = expendx.vGet("notenant", false);
        }

        var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == tenantid);

        string dbName = tableconfig.codeModel.TableName.Replace("upview_", "").StartsWith("sys_") || tableconfig.codeModel.TableName.Replace("upview_", "").ToLower()=="basic_storage" ? App.Configuration["DbSet:MasterDb"] : curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;

        var _dbRep = Db.GetSqlRepository();
        bool icus = tableconfig.codeModel.DatabaseName == "CustomDbContextLocator";
        if(icus)dbName="";

        // Sets the approval time from the database clock, AuditStatus from AuditType, and the
        // escaped memo; a null reason is stored as an empty string.
        string sql1 = $"update " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + $" set  ApproveTime=" + (timezoneEnable ? "UTC_TIMESTAMP" : "NOW") + $"(),AuditStatus=" + input.AuditType + ",ApproveMemo='" + MySqlHelper.EscapeString(input.AuditReason ?? "") + "',";
        sql1 += $"ApproveUser='" + CurrentUserInfo.UserId.ToString() + "',ApproveUserName=@username where ";
        // One id gives id=5; several give a list such as id in(5,7).
        if (input.Ids.Length == 1)
            sql1 += "id=" + input.Ids[0];
        else
            sql1 += "id in(" + string.Join(',', input.Ids) + ")";
        sql1 = SaaSHelper.FixSql(_dbProviderType, sql1);
        SqlLog.Write("audit", sql1, JsonConvert.SerializeObject(input));
        if (icus)
            Db.GetSqlRepository<CustomDbContextLocator>().SqlNonQuery(sql1, new { username = CurrentUserInfo.Name });
        else
            _dbRep.SqlNonQuery(sql1, new { username = CurrentUserInfo.Name });

        // The update above runs synchronously; this await only completes the async signature.
        await Task.CompletedTask;
    }

    /// <summary>
    /// 动态表单详情
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("detail")]
    public async Task<XnRestfulResult<Dictionary<string, object>>> Get(DetailDynamicTableInput input)
    {
        return await Get(input, CurrentUserInfo.TenantId);
    }

    /// <summary>
    /// 动态表单详情
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [NonAction]
    public async Task<XnRestfulResult<Dictionary<string, object>>> Get(DetailDynamicTableInput input, long tenantid)
    {
        // The provider drives both table naming and, for Oracle, the renaming of result columns.
        var _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
        string timezone = CurrentUserInfo.Timezone;
        var tableconfig = _codegen.GenerateCodeInfo(input.tid);
        if (tableconfig.codeModel == null)
            throw Oops.Oh($"动态表单不存在");

        var notenant = false;
        if (!string.IsNullOrEmpty(tableconfig.codeModel.ExtendField))
        {
            var expendx = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(tableconfig.codeModel.ExtendField);
            notenant = expendx.vGet("notenant", false);
        }
        var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == tenantid);

        string dbName = tableconfig.codeModel.TableName.Replace("upview_", "").StartsWith("sys_") || tableconfig.codeModel.TableName.Replace("upview_", "").ToLower()=="basic_storage" ? App.Configuration["DbSet:MasterDb"] : curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;
        
        var _dbRep = Db.GetSqlRepository();
        bool icus = tableconfig.codeModel.DatabaseName == "CustomDbContextLocator";
        if(icus)dbName="";

        // The master row is read by id without an isdeleted filter, so a soft-deleted record is
        // still returned.
        var sql1 = "select * from " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + $" where id=" + input.Id;
        DataTable dt1 =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(sql1): _dbRep.SqlQuery(sql1);
        // No row gives the not-found error.
        if (dt1.Rows.Count == 0)
            throw Oops.Oh($"数据不存在");

        // 转换 DataTable 时将 UTC 时间转换为用户时区时间
        ConvertDataTableTimeUtcToLocal(_dbProviderType,dt1, tableconfig, "M01");

        // The first row becomes a column-to-value dictionary; database nulls stay as DBNull
        // values.
        var ret = dt1.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => dt1.Rows[0][column]);

        var lstsub = JsonConvert.DeserializeObject<List<SubTabs>>(string.IsNullOrEmpty(tableconfig.codeModel.SubItem)?"[]":tableconfig.codeModel.SubItem);
        if(lstsub.Count>0)
        {
            lstsub[0].TableName=tableconfig.codeModel.DetailTableName.Replace("upview_", "");
            lstsub[0].TableKey=tableconfig.codeModel.DetailKey;
        }
                
        // Detail data is returned only when SubItem lists at least one sub-table, even for version
        // 1 forms; the version then picks the shape.
        if(lstsub.Count>0)
        {
            // Version 0 or null reads the single detail table into details as a DataTable. isAll
            // also includes soft-deleted rows.
            if(input.v==null || input.v==0)
            {
                var sql2 = "select * from " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.DetailTableName.Replace("upview_", "")) + $" where  " + (input.isAll ? "" : " isdeleted=0 and ") + tableconfig.codeModel.DetailKey + "=" + input.Id;
                string orderby = "";
                var listx = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "S01" && p.WhetherExtendField == "N").OrderBy(p => p.Sort);
                // Fields, taken in Sort order, add to ORDER BY through their orderby option: 1
                // means ascending, 2 means descending, and anything else is ignored.
                foreach (var field in listx)
                {
                    if (string.IsNullOrEmpty(field.ExtendField)) continue;
                    Dictionary<string, Object> ex = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Object>>(field.ExtendField);
                    string px = ex.vGet("orderby");
                    if (px == "1") orderby += " " + field.ColumnName + " asc ,";
                    else if (px == "2") orderby += " " + field.ColumnName + " desc ,";
                }
                // With no order fields the newest rows come first. Otherwise the trailing comma is
                // trimmed, so field A with option 1 and field B with option 2 give order by A asc
                // , B desc.
                if (orderby == "") sql2 += " order by CreatedTime desc";
                else sql2 += " order by " + orderby.Trim().TrimEnd(',') + " ";
                sql2=SaaSHelper.FixSql(_dbProviderType, sql2);
                SqlLog.Write("detail1", sql2, JsonConvert.SerializeObject(input));
                DataTable dt2 =icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(sql2): _dbRep.SqlQuery(sql2);

                // 转换 DataTable 时将 UTC 时间转换为用户时区时间
                ConvertDataTableTimeUtcToLocal(_dbProviderType,dt2, tableconfig, "S01");

                ret["details"] = dt2;
            }

            // Version 2 returns one list of row dictionaries per sub-table under mx, in SubItem
            // order.
            if(input.v==2)
            {
                List<List<Dictionary<string, object>>> mx = new List<List<Dictionary<string, object>>>();
                int mix = 0;
                foreach(var item in lstsub)
                {
                    // The alias t1 qualifies the deleted filter and the order columns.
                    var sql2 = "select * from " + SaaSHelper.FixTableName(_dbProviderType, dbName, item.TableName.Replace("upview_", "")) + $" t1 where  " + (input.isAll ? "" : " t1.isdeleted=0 and ") + item.TableKey + "=" + input.Id;
                    // mix is incremented before use, so the first sub-table reads its fields from
                    // area S01 and its times are converted with the S01 settings.
                    mix++;
                    string orderby = "";
                    var listx = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "S0" + mix.ToString() && p.WhetherExtendField == "N").OrderBy(p => p.Sort);
                    foreach (var field in listx)
                    {
                        if (string.IsNullOrEmpty(field.ExtendField)) continue;
                        Dictionary<string, Object> ex = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Object>>(field.ExtendField);
                        string px = ex.vGet("orderby");
                        if (px == "1") orderby += " t1." + field.ColumnName + " asc ,";
                        else if (px == "2") orderby += " t1." + field.ColumnName + " desc ,";
                    }
                    if (orderby == "") sql2 += " order by t1.CreatedTime desc";
                    else sql2 +=  " order by " + orderby.Trim().TrimEnd(',') + " ";
                    sql2=SaaSHelper.FixSql(_dbProviderType, sql2);
                    SqlLog.Write("detail2", sql2, JsonConvert.SerializeObject(input));
                    var dt2 = icus?Db.GetSqlRepository<CustomDbContextLocator>().SqlQuery(sql2):_dbRep.SqlQuery(sql2);

                    // 转换 DataTable 时将 UTC 时间转换为用户时区时间
                    ConvertDataTableTimeUtcToLocal(_dbProviderType,dt2, tableconfig, "S0" + mix.ToString());
                        
                    mx.Add(ConvertDataTableToList(dt2));
                }

                ret["mx"] = mx;
            }
        }

        var result = new XnRestfulResult<Dictionary<string, object>>()
        {
            Success = true,
            Message = "查询成功",
            Data = ret,
        };
        return await Task.FromResult(result);
    }

    /// <summary>
    /// Copies each DataRow into its own dictionary keyed by column name, keeping row order; an
    /// empty table gives an empty list.
    /// </summary>
    private static List<Dictionary<string, object>> ConvertDataTableToList(DataTable table)
    {
        List<Dictionary<string, object>> lstret = new List<Dictionary<string, object>>();
        foreach (DataRow dr in table.Rows)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            foreach (DataColumn dc in table.Columns)
            {
                ret[dc.ColumnName] = dr[dc];
            }
            lstret.Add(ret);
        }
        return lstret;
    }

    /// <summary>
    /// Changes only Oracle results. Column names are matched case-insensitively against the
    /// configured field names of the given area and renamed to the configured spelling, so later
    /// lookups by field name work. An EXTENDFIELD column becomes extendField. Other providers leave
    /// the table unchanged.
    /// </summary>
    public void ConvertDataTableField(string dbProviderType, DataTable table,SysCodeInfo tableconfig, string displayarea)
    {

        // 检查数据库类型
        if (dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase))
        {
            // 创建字段映射（大写字段名对应配置中的字段名）
            var fieldconfigMapping = tableconfig.codeList.Where(p => p.WhetherDisplayArea == displayarea && p.WhetherExtendField == "N");
            var fieldMapping = new Dictionary<string, string>();
            foreach (var item in fieldconfigMapping)
            {
                if (!string.IsNullOrEmpty(item.ColumnName))
                {
                    // The map is keyed by the upper-case name; if two configured names differ only
                    // by case, the later one wins.
                    fieldMapping[item.ColumnName.ToUpper()] = item.ColumnName;
                }
            }

            // 修改 DataTable 的列名（完全匹配才替换）
            foreach (DataColumn column in table.Columns)
            {
                if (fieldMapping.TryGetValue(column.ColumnName.ToUpper(), out string mappedName))
                {
                    // A column is renamed only when its whole name matches; columns without a
                    // configured field keep their original name.
                    column.ColumnName = mappedName;
                }
                else
                if (column.ColumnName.ToUpper() == "EXTENDFIELD")
                {
                    column.ColumnName = "extendField";
                }
            }
        }


    }

    public void ConvertDataTableTimeUtcToLocal(string dbProviderType, DataTable table, SysCodeInfo tableconfig,string displayarea)
    {
         
        // The renaming runs first so that the configured field names used below match the table's
        // columns.
        ConvertDataTableField(dbProviderType, table,tableconfig,displayarea);
        

        // Fields of the given area whose NetType is datetime or date are the ones converted with
        // this zone.
        string userTimeZone = CurrentUserInfo.Timezone;

        // 筛选出所有 NetType 为 "datetime" 或 "date" 的字段名
        List<string> datetimeFields = tableconfig.codeList
            .Where(p => p.WhetherDisplayArea == displayarea && p.WhetherExtendField == "N" && (p.NetType.ToLower() == "datetime" || p.NetType.ToLower()=="date"))  // 根据NetType字段筛选
            .Select(a => a.ColumnName)
            .ToList();

        // 遍历 DataTable 中的数据，将 UTC 时间转换为用户时区
        foreach (DataRow row in table.Rows)
        {
            if(row.Table.Columns.Contains("ExtendField"))
            {
                // Each row's ExtendField text is rewritten by JsonUtil.ConvertToCamelCase before
                // it is returned.
                row["ExtendField"] = Norlavo.SYS.Core.JsonUtil.ConvertToCamelCase( row["ExtendField"].ToString());
            }
            foreach (var column in datetimeFields)
            {
                if (row.Table.Columns.Contains(column))  // 确保表中包含该字段
                {
                    // Only DateTime values are converted from UTC to the user's zone; DBNull and
                    // other types are left alone.
                    var value = row[column];

                    // 检查字段是否为 DateTime 类型并且不是 DBNull
                    if (value is DateTime utcTime)
                    {
                        // 如果字段值为 DateTime 类型，进行时区转换
                        row[column] = Norlavo.SYS.Core.DateTimeToDateTime.ConvertUtcToDateTime(utcTime, userTimeZone);
                    }
                }
            }
        }
    }


    /// <summary>
    /// 动态表单删除
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("delete")]
    public async Task<XnRestfulResult<long>> Delete(DeleteDynamicTableInput input)
    {
        // Defaults to the caller's tenant, like the other public operations.
        return await Delete(input, CurrentUserInfo.TenantId);
    }

    /// <summary>
    /// 动态表单删除
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [NonAction]
    public async Task<XnRestfulResult<long>> Delete(DeleteDynamicTableInput input, long tenantid)
    {

        // Only a null Ids array falls back to the single Id; an empty array deletes nothing.
        if (input.Ids == null)
        {
            input.Ids = new long[1];
            input.Ids[0] = input.Id;
        }
        var _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
        var tableconfig = _codegen.GenerateCodeInfo(input.tid);
        if (tableconfig.codeModel == null)
            throw Oops.Oh($"动态表单不存在");

        var notenant = false;
        if (!string.IsNullOrEmpty(tableconfig.codeModel.ExtendField))
        {
            var expendx = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(tableconfig.codeModel.ExtendField);
            notenant = expendx.vGet("notenant", false);
        }

        var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == tenantid);

        string dbName = tableconfig.codeModel.TableName.Replace("upview_", "").StartsWith("sys_") || tableconfig.codeModel.TableName.Replace("upview_", "").ToLower()=="basic_storage" ? App.Configuration["DbSet:MasterDb"] : curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;
        
        var _dbRep = Db.GetSqlRepository();
        bool icus = tableconfig.codeModel.DatabaseName == "CustomDbContextLocator";
        if(icus)dbName="";

        var lstsub = JsonConvert.DeserializeObject<List<SubTabs>>(string.IsNullOrEmpty(tableconfig.codeModel.SubItem)?"[]":tableconfig.codeModel.SubItem);
        if(lstsub.Count>0)
        {
            lstsub[0].TableName=tableconfig.codeModel.DetailTableName.Replace("upview_", "");
            lstsub[0].TableKey=tableconfig.codeModel.DetailKey;
        }
        // Each id is soft-deleted with statements run immediately: master row first, then the
        // detail rows that point at it.
        foreach (var id in input.Ids)
        {
            var up1 = "update " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.TableName.Replace("upview_", "")) + $" set isdeleted=1 where id=" + id;
            if (icus) Db.GetSqlRepository<CustomDbContextLocator>().SqlNonQuery(up1); else _dbRep.SqlNonQuery(up1);
            if(lstsub.Count>0)
            {
                // Version 0 or null clears the single detail table by DetailKey, and version 2
                // clears every sub-table by its TableKey. Both require SubItem to list at least
                // one sub-table.
                if(input.v==null || input.v==0)
                {
                    var up2 = "update " + SaaSHelper.FixTableName(_dbProviderType, dbName, tableconfig.codeModel.DetailTableName.Replace("upview_", "")) + $" set isdeleted=1 where " + tableconfig.codeModel.DetailKey + "=" + id;
                    if (icus) Db.GetSqlRepository<CustomDbContextLocator>().SqlNonQuery(up2); else _dbRep.SqlNonQuery(up2);
                }
                if(input.v==2)
                {
                    foreach(var item in lstsub)
                    {
                        var up2 = "update " + SaaSHelper.FixTableName(_dbProviderType, dbName, item.TableName.Replace("upview_", "")) + $" set isdeleted=1 where " + item.TableKey + "=" + id;
                        if (icus) Db.GetSqlRepository<CustomDbContextLocator>().SqlNonQuery(up2); else _dbRep.SqlNonQuery(up2);
                    }
                }
            }
        }

        // Data is always 0; the result carries no count of affected rows.
        var result = new XnRestfulResult<long>()
        {
            Success = true,
            Message = "删除成功",
            Data = 0,
        };
        return await Task.FromResult(result);
    }

    /// <summary>
    /// Turns a request string into the SQL literal for one field, chosen by its NetType. The result
    /// is spliced directly into statement text, so each branch returns a number, a quoted escaped
    /// string, or null.
    /// </summary>
    [NonAction]
    private async Task<string> TurnValue(SysCodeGenConfig bf, string tablename, string val)
    {
        var extend = bf.ExtendField.vToJson();
        switch (bf.NetType.ToLower())
        {
            case "fk":
            case "long":
                // Whole integers only: -42 gives -42, while 4.2 or an empty string gives null.
                return (val != "" && Regex.IsMatch(val, @"^-?\d+$")) ? Convert.ToInt64(val).ToString() : "null";
            case "string":
            case "text":
                // An empty serial-number field gets a generated value. A NEWLSH rule from the
                // field's ExtendField goes to the code-rule service. Otherwise the LSH key, or a
                // default key of table and column such as orders_billno, goes to the serial-number
                // service.
                if (bf.EffectType == "lsh" && val == "")
                {

                    var newlsh = extend.vGet("NEWLSH");
                    if (newlsh != "")
                    {
                        val = await CodeRuleMainService.GenerateCodeAsync(newlsh);
                    }
                    else
                    {
                        var codekey = extend.vGet("LSH");
                        if (codekey == "") codekey = tablename + "_" + bf.ColumnName;
                        val = await _sysAssNumService.GetCodedInfo(codekey);
                    }
                }
                // Strings are escaped for MySQL and wrapped in single quotes; an empty string
                // stays as ''.
                return "'" + MySqlHelper.EscapeString(val) + "'";
            case "bool":
                // Only the text 1 counts as true; anything else, including the word true, is
                // stored as 0.
                return val == "1" ? "1" : "0";
            case "int":
                // Values that fail the pattern become 0 rather than null.
                return (val != "" && Regex.IsMatch(val, @"^-?\d*$")) ? Convert.ToInt32(val).ToString() : "0";
            case "decimal":
                // Values that fail the decimal pattern become 0 rather than null.
                return (val != "" && Regex.IsMatch(val, @"^-?\d*\.?\d*$")) ? Convert.ToDecimal(val).ToString() : "0";
            case "datetime":
                // Empty or the text null stores NULL. Other values are parsed, treated as the
                // user's local time, converted to UTC and formatted as yyyy-MM-dd HH:mm:ss.
                if (val == "" || val == "null") return "null";
                val = Norlavo.SYS.Core.DateTimeToDateTime.ConvertDateTimeToUtc(DateTime.Parse(val), CurrentUserInfo.Timezone).ToString("yyyy-MM-dd HH:mm:ss");
                return "'" + val + "'";
            default:
                // Unknown types are written as NULL, so such a field never keeps a request value.
                return "null";
        }
    }

    /// <summary>
    /// Maps a field type name to a MySQL column type; unmapped names get (0) appended, so int
    /// becomes int(0).
    /// </summary>
    [NonAction]
    private string getdbtype(string lx)
    {
        switch (lx.ToLower())
        {
            case "long":
                return "bigint(0)";
            case "string":
                return "varchar(50)";
            case "bool":
                return "tinyint(0)";
            case "decimal":
                return "decimal(18,3)";
            default:
                return lx.ToLower() + "(0)";
        }
    }

    /// <summary>
    /// Builds the ancestor path for a menu under parent pid. The root gives [0],; otherwise the
    /// parent's Pids gains [pid],, so a parent with [0], and pid 5 yields [0],[5],. The parent menu
    /// must exist.
    /// </summary>
    [NonAction]
    private async Task<string> CreateNewPids(long pid)
    {
        if (pid == 0)
        {
            return "[0],";
        }


        var pmenu = await _sysMenuRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == pid);

        return pmenu.Pids + "[" + pid + "],";
    }

    /// <summary>
    /// Normalises a JSON object value. Null or empty text gives the default; otherwise the text is
    /// parsed as an object, its Json.NET tokens are turned into plain values by ProcessNestedJson,
    /// and it is serialised again in compact form. Text that is not a JSON object makes the
    /// deserialisation throw.
    /// </summary>
    [NonAction]
    private string CheckJsonString(object jobj, string defaultvalue = "{}")
    {
        if (jobj == null) return defaultvalue;
        if (string.IsNullOrEmpty(jobj.ToString())) return defaultvalue;

        var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(jobj.ToString());

        ProcessNestedJson(dict);
        return Newtonsoft.Json.JsonConvert.SerializeObject(dict);
    }

    /// <summary>
    /// Replaces Json.NET token values inside a dictionary with plain values. Nested objects become
    /// dictionaries, handled recursively; arrays are rebuilt with their objects normalised the same
    /// way; scalar tokens become their raw values.
    /// </summary>
    [NonAction]
    private void ProcessNestedJson(Dictionary<string, object> dict)
    {
        // The keys are copied first because entries are reassigned inside the loop.
        var keys = new List<string>(dict.Keys);
        foreach (var key in keys)
        {
            var value = dict[key];
            // Null entries stay null and need no conversion.
            if (value == null) continue;

            switch (value)
            {
                case string str:
                    dict[key] = str;
                    break;

                case Newtonsoft.Json.Linq.JObject jObject:
                    // Nested objects are converted and processed to any depth before replacing the
                    // token.
                    var nestedDict = jObject.ToObject<Dictionary<string, object>>();
                    ProcessNestedJson(nestedDict);
                    dict[key] = nestedDict;
                    break;

                case Newtonsoft.Json.Linq.JArray jArray:
                    var newArray = new Newtonsoft.Json.Linq.JArray();
                    foreach (var item in jArray)
                    {
                        if (item is Newtonsoft.Json.Linq.JObject itemJObject)
                        {
                            var itemDict = itemJObject.ToObject<Dictionary<string, object>>();
                            ProcessNestedJson(itemDict);
                            // Normalised object items go back into the array as JObjects built
                            // from the processed dictionary.
                            newArray.Add(Newtonsoft.Json.Linq.JObject.FromObject(itemDict));
                        }
                        else if (item is Newtonsoft.Json.Linq.JValue itemJValue)
                        {
                            // Array scalars follow the same rules as top-level values: strings
                            // stay strings, JSON null stays null, and other scalars keep their raw
                            // value.
                            if (itemJValue.Type == Newtonsoft.Json.Linq.JTokenType.String && itemJValue.Value != null)
                            {
                                newArray.Add(itemJValue.Value<string>());
                            }
                            else if (itemJValue.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                            {
                                newArray.Add(Newtonsoft.Json.Linq.JValue.CreateNull());
                            }
                            else
                            {
                                newArray.Add(itemJValue.Value);
                            }
                        }
                        else
                        {
                            // Nested arrays and other tokens inside an array are kept as they are,
                            // without recursion.
                            newArray.Add(item);
                        }
                    }
                    dict[key] = newArray;
                    break;

                case Newtonsoft.Json.Linq.JValue jValue:
                    // String tokens become .NET strings, and JSON null becomes null. Other scalars
                    // keep their underlying value, such as a long or a boolean.
                    if (jValue.Type == Newtonsoft.Json.Linq.JTokenType.String && jValue.Value != null)
                    {
                        dict[key] = jValue.Value<string>();
                    }
                    else if (jValue.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                    {
                        dict[key] = null;
                    }
                    else
                    {
                        dict[key] = jValue.Value; // 分离出 JValue 的原始值
                    }
                    break;

                default:
                    dict[key] = value; // 处理非 JSON 数据
                    break;
            }
        }
    }
}
