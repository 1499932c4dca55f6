/*
 * Builds and runs paged SQL list queries from code-generation table configuration, returning rows,
 * counts and optional column sums. The non-generic QueryAsync loads a table's configuration by id,
 * chooses a database name from the table name and the current tenant, adds default filters through
 * ApplyQueryDefaultFilter, and turns each search condition into SQL text through GetWhereSql,
 * which quotes values with EscapeSqlValue. It then runs a count query, one SUM query per
 * configured column and the page query, and rebuilds the result DataTable with configured column
 * names and converted values. The generic QueryAsync builds a simpler parameterized query from
 * explicit field, JSON-path, join and select descriptions against the default repository.
 */
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Norlavo.SYS.Application;
using Norlavo.SYS.Application.Service.Common.Query;
using Norlavo.SYS.Core;
using Norlavo.SYS.WMS.Application.SaaS;

namespace Norlavo.SYS.WMS.Application.Service.Common.Query
{
    /// <summary>
    /// Registered with a transient lifetime through ITransient; it keeps no per-request state
    /// beyond the two injected services.
    /// </summary>
    public class QueryCommonService : IQueryCommonService, ITransient
    {
        /// <summary>
        /// Supplies, for a table id, the table model (codeModel) and its field list (codeList) that
        /// drive every clause built below.
        /// </summary>
        private readonly ICodeGenConfigService _codegen;
        /// <summary>
        /// Used only to find the current tenant record, whose type and short code choose the
        /// database name.
        /// </summary>
        private readonly ISysTenantService _sysTenantService;

        public QueryCommonService(ISysTenantService sysTenantService, ICodeGenConfigService codegen)
        {
            _codegen = codegen;
            _sysTenantService = sysTenantService;
        }


        /// <summary>
        /// Steps run in a fixed order: configuration and database choice, default filters, the
        /// WHERE and JOIN text, count, sums, then the ordered page query. The optional db is used
        /// only when the table is not bound to CustomDbContextLocator; a null db falls back to the
        /// default repository.
        /// </summary>
        public async Task<PageResult> QueryAsync(SassPageInput input, ISqlRepository db = null)
        {
            // Read once and used later to convert datetime columns of every returned row.
            string timezone = CurrentUserInfo.Timezone;
            if (input.tid == null)
                throw Oops.Oh("参数无效");
            // The cast relies on the null check of tid just above.
            var tableconfig = _codegen.GenerateCodeInfo((long)input.tid);
            if (tableconfig.codeModel == null)
                throw Oops.Oh("配置不存在");
            // notenant drops the tenant filter and groupflag replaces the value separators in
            // GetWhereSql; both come from the table's ExtendField JSON, and notenant is false when
            // the key is absent.
            bool notenant = false;
            string groupflag = "";
            if (!string.IsNullOrEmpty(tableconfig.codeModel.ExtendField))
            {
                var expendx = JsonConvert.DeserializeObject<Dictionary<string, object>>(tableconfig.codeModel.ExtendField);
                notenant = expendx.vGet<bool>("notenant", false);
                groupflag = expendx.vGet("groupflag");
            }
            SysCodeGen config = tableconfig.codeModel;
            List<SysCodeGenConfig> fields = tableconfig.codeList;
            // An empty SubItem is treated as an empty list, so no detail joins or detail
            // conditions are built.
            var lstsub = JsonConvert.DeserializeObject<List<SubTabs>>(string.IsNullOrEmpty(tableconfig.codeModel.SubItem) ? "[]" : tableconfig.codeModel.SubItem);
            if (lstsub.Count > 0)
            {
                // Only the first sub-tab takes its table name and key from the detail
                // configuration, with the "upview_" text removed from the name; later sub-tabs
                // keep the values from the JSON.
                lstsub[0].TableName = tableconfig.codeModel.DetailTableName.Replace("upview_", "");
                lstsub[0].TableKey = tableconfig.codeModel.DetailKey;
            }
            SysTenant curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);
            // Tables starting with "sys_" and basic_storage use the master database; other tables
            // use the public database for public tenants, or the SaaS prefix followed by the
            // tenant short code, e.g. prefix "saas_" and code "ab" give "saas_ab".
            string dbName = (config.TableName.StartsWith("sys_") || config.TableName.ToLower() == "basic_storage") ? App.Configuration["DbSet:MasterDb"] : (curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode);
            // Falls back to MySql when the key is missing; the value steers table-name fixing, SQL
            // fixing and the JSON and LIKE syntax in GetWhereSql.
            string _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            if (db == null)
                db = Db.GetSqlRepository();
            // For tables bound to the custom locator the database name is cleared, so table names
            // are not qualified, and all three queries go to that locator's repository instead of
            // db.
            bool icus = (config.DatabaseName == "CustomDbContextLocator");

            if (icus)
                dbName = "";
            // Nothing is added to this list in this method; condition values are written into the
            // SQL text by GetWhereSql.
            List<object> parameters = new List<object>();
            // 默认查询：仅当未显式提交该字段条件时注入，避免分页/查询过程覆盖用户条件
            input.SearchParameters = ApplyQueryDefaultFilter(input.SearchParameters, fields);

            string join = "";
            // The base filter hides soft-deleted rows; isAll swaps it for 1=1 so deleted rows are
            // returned, while the tenant and storage filters below still apply.
            string where = " where t0.IsDeleted=0  ";
            if (input.isAll)
                where = " where 1=1 ";
            if (!notenant)
                where += " and t0.Tenantid=" + CurrentUserInfo.TenantId;
            // Tables with a basicstorageid column are limited to the user's current storage id or
            // to rows whose id is 0.
            if (fields.Count(p => p.ColumnName.ToLower() == "basicstorageid") > 0)
                where += " and (t0.basicstorageid=" + CurrentUserInfo.CkId + " or t0.basicstorageid=0)";
            // Group super admins are limited to their own organization, but only on tables that
            // have a sysorgid column.
            if (CurrentUserInfo.UserType == (int)AdminType.GroupSuperAdmin && fields.Count(p => p.ColumnName.ToLower() == "sysorgid") > 0)
                where += " and t0.sysOrgId=" + CurrentUserInfo.OrgId;

            //分组
            var fz = input.SearchParameters.Select(p => p.OrGroup).Distinct().ToList();
            // Lower-cased field names of all conditions, used only to decide which detail tables
            // must be joined.
            var queryParams = input.SearchParameters.Select(a => a.Field.ToLower()).ToList();
            //关联表
            for (int i = 0; i < lstsub.Count; i++)
            {
                var item = lstsub[i];
                var xh = i + 1;
                // Sub-tab i is tied to alias t{i+1} and display area "S0"+(i+1); e.g. the second
                // sub-tab uses t2 and "S02".
                var detailFields = fields.Where(a => a.WhetherDisplayArea == "S0" + xh.ToString()).ToList();
                var allDetailQueryParams = detailFields.Where(a => queryParams.Contains(a.ColumnName.ToLower()) && a.QueryWhether == "Y").Select(a => a.ColumnName.ToLower()).ToList();
                // An inner join is added only when a queried field is a queryable field of that
                // sub-tab, so main rows without matching detail rows drop out; DISTINCT in the
                // later queries removes duplicates caused by one-to-many details.
                if (allDetailQueryParams.Any())
                    join += $" join {SaaSHelper.FixTableName(_dbProviderType, dbName, item.TableName)} t{xh} on t0.id=t{xh}.{item.TableKey} and t{xh}.IsDeleted=0";
            }
            // Each distinct OrGroup value yields one parenthesized block; conditions with an empty
            // group are joined with and, others with or, and the blocks are then ANDed onto the
            // filter.
            foreach (string z in fz)
            {
                //不同的分组条件
                List<string> conditions = new List<string>();
                //所有当前分组的参数
                List<Condition_Plus> tj = input.SearchParameters.Where(p => p.OrGroup == z).ToList();
                //逐条处理条件
                foreach (Condition_Plus param in tj)
                {
                    // When some field of this name is marked queryable, only queryable matches are
                    // used below; otherwise any field with the name matches, queryable or not.
                    bool checkwhere = fields.Count(a => a.ColumnName.ToLower() == param.Field.ToLower() && a.QueryWhether == "Y") > 0;
                    for (int i = 0; i < lstsub.Count; i++)
                    {
                        var item = lstsub[i];
                        var xh = i + 1;
                        // A field name found in several sub-tabs adds one condition per sub-tab,
                        // each on its own alias.
                        SysCodeGenConfig detailFields = fields.FirstOrDefault(a => a.WhetherDisplayArea == "S0" + xh.ToString() && a.ColumnName.ToLower() == param.Field.ToLower() && (!checkwhere || a.QueryWhether == "Y"));
                        if (detailFields != null)
                        {
                            conditions.Add(GetWhereSql(detailFields, "t" + xh.ToString(), param, groupflag, _dbProviderType));
                        }
                    }
                    // A name present in both the main area and a detail area gives two conditions
                    // in the same group.
                    var mfield = fields.FirstOrDefault(a => a.WhetherDisplayArea == "M01" && a.ColumnName.ToLower() == param.Field.ToLower() && (!checkwhere || a.QueryWhether == "Y"));
                    if (mfield != null)
                    {
                        conditions.Add(GetWhereSql(mfield, "t0", param, groupflag, _dbProviderType));
                    }
                }
                //当前分组条件
                if (conditions.Count > 0)
                    where += " and (" + string.Join(string.IsNullOrEmpty(z) ? " and " : " or ", conditions) + ") ";
            }

            #region 总数

            // Counts distinct main ids because the detail joins can repeat a main row.
            string countQuery = $"SELECT COUNT(DISTINCT t0.id) FROM {SaaSHelper.FixTableName(_dbProviderType, dbName, config.TableName)} t0 {join} {where}";
            countQuery = SaaSHelper.FixSql(_dbProviderType, countQuery);
            SqlLog.Write("countquery", countQuery, "");
            int totalCount = icus ? await Db.GetSqlRepository<CustomDbContextLocator>().SqlScalarAsync<int>(countQuery, parameters.ToArray()) : await db.SqlScalarAsync<int>(countQuery, parameters.ToArray());

            #endregion
            #region 合计

            List<Dictionary<string, object>> sumFields = new List<Dictionary<string, object>>();
            // Sum candidates are real main-table columns whose ExtendField JSON has "sum" equal to
            // 1.
            List<SysCodeGenConfig> sumFieldList = fields.Where(p => p.WhetherDisplayArea == "M01" && p.WhetherExtendField == "N" && !string.IsNullOrEmpty(p.ExtendField)).ToList();
            foreach (var item in sumFieldList)
            {
                // A parse or query failure for one column skips only that column's total.
                try
                {
                    var ex = JsonConvert.DeserializeObject<Dictionary<string, object>>(item.ExtendField);
                    int hz = ex.vGet<int>("sum");
                    if (hz == 1)
                    {
                        // The IN subquery reuses the join and filter so the sum covers all
                        // matching rows, not just the page, and joined detail rows cannot count a
                        // main row twice.
                        string sumQuery = $"SELECT SUM(t0.{item.ColumnName}) FROM {SaaSHelper.FixTableName(_dbProviderType, dbName, config.TableName)} t0 WHERE t0.id IN (SELECT t0.id FROM {SaaSHelper.FixTableName(_dbProviderType, dbName, config.TableName)} t0 {join} {where})";
                        var sumValue = icus ? await Db.GetSqlRepository<CustomDbContextLocator>().SqlScalarAsync<object>(sumQuery, parameters.ToArray()) : await db.SqlScalarAsync<object>(sumQuery, parameters.ToArray());
                        // A DBNull sum, e.g. when no row matches, is reported as 0.
                        sumFields.Add(new Dictionary<string, object>() { { "field", item.ColumnName }, { "total", sumValue is DBNull ? 0 : sumValue } });
                    }
                }
                catch { }
            }
            #endregion

            string sqlQuery = $"SELECT distinct t0.*  FROM {SaaSHelper.FixTableName(_dbProviderType, dbName, config.TableName)} t0 {join} {where}";
            // 排序
            string orderby = "";
            if (!string.IsNullOrEmpty(input.SortOrder))
            {
                // SortField must match a main-area column name exactly, case included; an unknown
                // field adds no user sort. "ascend" gives asc and any other order gives desc.
                var sccx = fields.FirstOrDefault(p => p.ColumnName == input.SortField && p.WhetherDisplayArea == "M01");
                if (sccx != null)
                    orderby = $"  {(sccx.WhetherExtendField == "Y" ? "JSON_UNQUOTE(JSON_EXTRACT(t0.ExtendField,'$." + input.SortField + "'))" : "t0." + input.SortField)} {(input.SortOrder.ToLower() == "ascend" ? "asc" : "desc")} ,";
            }
            // Columns whose ExtendField has orderby "1" (asc) or "2" (desc) are appended after the
            // user sort, in their configured Sort order.
            foreach (var item in fields.Where(p => p.WhetherDisplayArea == "M01" && p.WhetherExtendField == "N").OrderBy(p => p.Sort))
            {

                if (string.IsNullOrEmpty(item.ExtendField))
                    continue;
                var ex = JsonConvert.DeserializeObject<Dictionary<string, object>>(item.ExtendField);
                string px = ex.vGet("orderby");
                if (px == "1")
                    orderby += $" t0.{item.ColumnName} asc ,";
                else if (px == "2")
                    orderby += $" t0.{item.ColumnName} desc ,";
            }
            // Without any sort term, rows come newest first by CreatedTime.
            if (orderby == "")
                sqlQuery += $" order by t0.CreatedTime desc";
            else
                sqlQuery += $" order by {orderby.Trim().TrimEnd(',')} ";



            // PageNo is 1-based; e.g. PageNo 3 with PageSize 20 gives OFFSET 40.
            int offset = (input.PageNo - 1) * input.PageSize;
            sqlQuery += $" LIMIT {input.PageSize} OFFSET {offset}";

            // Applied after the whole text is built, so the fixing also sees the ORDER BY and
            // LIMIT parts.
            sqlQuery = SaaSHelper.FixSql(_dbProviderType, sqlQuery);
            SqlLog.Write("query", sqlQuery, JsonConvert.SerializeObject(input));
            DataTable items = icus ? await Db.GetSqlRepository<CustomDbContextLocator>().SqlQueryAsync(sqlQuery, parameters.ToArray()) : await db.SqlQueryAsync(sqlQuery, parameters.ToArray());
            // Real main-table fields, used to restore configured column-name casing and to pick
            // value conversions.
            var mainlist = tableconfig.codeList.Where(p => p.WhetherDisplayArea == "M01" && p.WhetherExtendField == "N").ToList();
            // 创建一个新的 DataTable，只包含主表数据
            // 创建列名映射字典（不区分大小写）
            var columnNameMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // 遍历 items 的列，建立反向映射
            foreach (DataColumn column in items.Columns)
            {
                // Source columns matching a main field, ignoring case, take the configured name;
                // ExtendField becomes "extendField"; any other column keeps its name.
                var field = mainlist.FirstOrDefault(f =>
                    string.Equals(f.ColumnName, column.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (field != null)
                {
                    columnNameMap[column.ColumnName] = field.ColumnName;
                }
                else
                {
                    // 特殊处理 ExtendField 列
                    if (string.Equals(column.ColumnName, "EXTENDFIELD", StringComparison.OrdinalIgnoreCase))
                    {
                        columnNameMap[column.ColumnName] = "extendField";
                    }
                    else
                    {
                        // 对于其他列（如关联表的列），保持原名
                        columnNameMap[column.ColumnName] = column.ColumnName;
                    }
                }
            }

            // 创建新的 DataTable，使用映射后的列名（保持原顺序）
            var newTable = new DataTable();
            // Two source columns that map to the same name, ignoring case, share one column; in
            // the row copy the later column's value overwrites the earlier one.
            var addedColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // 跟踪已添加的列名

            foreach (DataColumn column in items.Columns)
            {
                var newColumnName = columnNameMap[column.ColumnName];
                if (!addedColumns.Contains(newColumnName))
                {
                    var newColumn = new DataColumn(newColumnName, column.DataType);
                    newTable.Columns.Add(newColumn);
                    addedColumns.Add(newColumnName);
                }
            }
            // 复制数据并处理转换
            foreach (DataRow row in items.Rows)
            {
                var newRow = newTable.NewRow();
                foreach (DataColumn column in items.Columns)
                {
                    var newColumnName = columnNameMap[column.ColumnName];
                    object value = row[column.ColumnName];

                    // 处理 ExtendField 列（无论是否主表）
                    if (column.ColumnName.Equals("ExtendField", StringComparison.OrdinalIgnoreCase))
                    {
                        // The JSON text in ExtendField has its keys converted to camel case; a
                        // null value is passed as an empty string.
                        value = JsonUtil.ConvertToCamelCase(value?.ToString() ?? "");
                    }
                    else
                    {
                        // 主表字段处理
                        var field = mainlist.FirstOrDefault(f =>
                            string.Equals(f.ColumnName, column.ColumnName, StringComparison.OrdinalIgnoreCase));
                        if (field != null)
                        {
                            // 日期时区转换
                            if ((field.NetType.ToLower() == "datetime" || field.NetType.ToLower() == "date") && value is DateTime dateValue)
                            {
                                // Stored datetimes are converted from UTC to the user's timezone
                                // read at the start.
                                value = DateTimeToDateTime.ConvertUtcToDateTime(dateValue, timezone);
                            }

                            // 字符串空值转换
                            if (field.NetType.ToLower() == "string" && (value == null || value is DBNull))
                            {
                                // Null string fields become "" so the row never holds DBNull for
                                // them.
                                value = "";
                            }
                        }
                    }
                    // 统一用映射后的列名赋值
                    newRow[newColumnName] = value ?? DBNull.Value;
                }
                newTable.Rows.Add(newRow);
            }
            // 用新表替换原表
            items = newTable;
            // e.g. 45 rows with PageSize 20 gives 2.25, rounded up to 3 pages.
            int totalPages = (int)Math.Ceiling((double)totalCount / input.PageSize);
            // Total is null when no column is configured for summing.
            return new PageResult()
            {
                PageNo = input.PageNo,
                PageSize = input.PageSize,
                Rows = items,
                TotalPage = totalPages,
                TotalRows = totalCount,
                Total = sumFields.Count > 0 ? sumFields : null
            };
        }

        public async Task<PageResult<T>> QueryAsync<T>(string tableName, List<QueryParam> queryParams, List<JsonQueryParam> jsonQueryParams, List<JoinQueryParam> joinQueryParams = null, List<FieldSelectParam> selectParams = null, int pageIndex = 1, int pageSize = 10)
        {
            // 获取默认数据库连接上下文
            ISqlRepository sqlRepository = Db.GetSqlRepository();
            // 构建查询语句
            List<object> parameters = new List<object>();
            List<string> conditions = new List<string>();
            List<string> selectFields = new List<string>();
            // 构建查询条件
            foreach (var param in queryParams)
            {
                // The placeholder index is the list count before the add, so both loops number
                // parameters @p0, @p1 and so on in order.
                conditions.Add($"{param.TableName}.{param.FieldName} = @p{parameters.Count}");
                parameters.Add(param.Value);
            }
            foreach (var param in jsonQueryParams)
            {
                // Compares a value read from a JSON column at the given path, in MySQL JSON
                // function syntax.
                conditions.Add($"JSON_UNQUOTE(JSON_EXTRACT({param.TableName}.{param.FieldName}, '$.{param.Path}')) = @p{parameters.Count}");
                parameters.Add(param.Value);
            }
            // 构建指定字段
            if (selectParams != null && selectParams.Any())
                selectFields = selectParams.Select(p => $"{p.TableName}.{p.FieldName} AS {p.Alias}").ToList();
            else
            {
                selectFields.Add("*");
            }
            // 构建 SELECT 子句
            string selectClause = string.Join(", ", selectFields);
            // 构建 WHERE 子句
            string conditionClause = conditions.Any() ? " WHERE " + string.Join(" AND ", conditions) : string.Empty;
            // 构建 JOIN 子句（如果有）
            string joinClause = string.Empty;
            if (joinQueryParams != null && joinQueryParams.Any())
            {
                // Each entry becomes an inner join whose ON text is taken as given.
                var joinConditions = joinQueryParams.Select(jp => "JOIN " + jp.TableName + " ON " + jp.Condition);
                joinClause = " " + string.Join(" ", joinConditions);
            }
            // 构建总记录数查询语句
            string countQuery = $"SELECT COUNT(*) FROM {tableName} {joinClause} {conditionClause}";
            // 执行总记录数查询
            int totalCount = await sqlRepository.SqlScalarAsync<int>(countQuery, parameters.ToArray());
            // 构建分页查询语句
            string sqlQuery = $"SELECT {selectClause} FROM {tableName} {joinClause} {conditionClause}";
            // e.g. pageIndex 2 with pageSize 10 gives OFFSET 10.
            int offset = (pageIndex - 1) * pageSize;
            sqlQuery += $" LIMIT {pageSize} OFFSET {offset}";
            // 执行分页查询
            List<T> items = await sqlRepository.SqlQueryAsync<T>(sqlQuery, parameters.ToArray());
            // 计算总页数
            int totalPages = (int)Math.Ceiling((double)totalCount / pageSize);
            // 返回分页结果
            return new PageResult<T>()
            {
                PageNo = pageIndex,
                PageSize = pageSize,
                Rows = items,
                TotalPage = totalPages,
                TotalRows = totalCount
            };
        }


        /// <summary>
        /// 读取字段 ExtendField 的 querydefault 配置，自动注入默认过滤条件。
        /// 约定：
        /// 1) querydefault 为空或包含 {now} 时，本函数不主动注入；
        /// 2) querydefault 为固定值时，仅在 SearchParameters 中未出现该字段条件时自动追加；
        /// 3) 同字段支持多个默认值（逗号/竖线/斜杠分隔）。
        /// </summary>
        private List<Condition_Plus> ApplyQueryDefaultFilter(List<Condition_Plus> searchParameters, List<SysCodeGenConfig> fields)
        {
            // A null list is replaced, so the caller always receives a list.
            if (searchParameters == null)
                searchParameters = new List<Condition_Plus>();

            foreach (var field in fields)
            {
                if (string.IsNullOrEmpty(field.ExtendField))
                    continue;

                try
                {
                    var ex = JsonConvert.DeserializeObject<Dictionary<string, object>>(field.ExtendField);
                    // A missing key, an empty value or any value containing {now} skips the field.
                    var queryDefault = ex?.vGet<string>("querydefault", null);
                    if (string.IsNullOrEmpty(queryDefault) || queryDefault.Contains("{now}"))
                        continue;

                    // Splits on ASCII comma, full-width comma, pipe and slash; e.g. "A，B|C" gives
                    // three values, stored back as "A,B,C".
                    var values = queryDefault
                        .Split(new[] { ',', '，', '|', '/' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(v => v.Trim())
                        .Where(v => !string.IsNullOrEmpty(v))
                        .Select(v =>
                        {
                            if (string.Equals(v, "{now}", StringComparison.OrdinalIgnoreCase))
                                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            return v;
                        })
                        .ToList();
                    if (values.Count == 0)
                        continue;

                    // Only the first condition on the field, matched ignoring case, is considered.
                    var exist = searchParameters.FirstOrDefault(p =>
                        string.Equals(p.Field, field.ColumnName, StringComparison.OrdinalIgnoreCase));
                    if (exist == null)
                    {
                        // A new condition uses equality and is marked as a JSON field when the
                        // column is an extend field, so GetWhereSql reads it from ExtendField.
                        searchParameters.Add(new Condition_Plus()
                        {
                            Field = field.ColumnName,
                            Op = QueryTypeEnum.等于,
                            Value = string.Join(",", values),
                            Extend = field.WhetherExtendField == "Y" ? "Y" : "N"
                        });
                    }
                    else
                    {
                        // 当查询条件已经触及该字段时，只补齐缺失的 Value / Extend，
                        // 不覆盖用户的 Op / OrGroup 设计，避免误改用户主动查询意图。
                        if (string.IsNullOrWhiteSpace(exist.Extend))
                            exist.Extend = field.WhetherExtendField == "Y" ? "Y" : "N";
                        // A value the user already gave is kept; only a blank one is filled with
                        // the defaults.
                        if (string.IsNullOrWhiteSpace(exist.Value))
                            exist.Value = string.Join(",", values);
                    }
                }
                catch
                {
                    // 默认查询配置存在历史脏数据时，不影响主列表查询流程。
                }
            }

            // The same list instance is changed in place and returned.
            return searchParameters;
        }

        /// <summary>
        /// Prefers an exact name match, then a case-insensitive match returning the configured
        /// casing, and otherwise returns the key unchanged.
        /// </summary>
        private string CheckFiledName(List<SysCodeGenConfig> config, string key)//检查匹配字段如key:code
        {
            if (config.Count(p => p.ColumnName == key) > 0)
                return key;
            foreach (var item in config)
                if (string.Equals(item.ColumnName, key, StringComparison.OrdinalIgnoreCase))
                    return item.ColumnName;

            return key;
        }



        /// <summary>
        /// Returns one SQL fragment for a condition: "1=1" when the value is blank or holds only
        /// separators, "1=0" for the __NO_RESULT__ marker, and otherwise an OR of one comparison
        /// per separated value. The operator stays "=" unless the Op matches one of the checks
        /// below.
        /// </summary>
        private string GetWhereSql(SysCodeGenConfig configs, string tableName, Condition_Plus condition, string groupflag, string dbProviderType = "MySql")
        {
            List<string> lstems = new List<string>();
            string Whereitem = "";
            string symbol = "=";
            if (condition.Op == QueryTypeEnum.模糊查询) symbol = "like";
            if (condition.Op == QueryTypeEnum.小于等于) symbol = "<=";
            if (condition.Op == QueryTypeEnum.大于等于) symbol = ">=";
            if (condition.Op == QueryTypeEnum.小于) symbol = "<";
            if (condition.Op == QueryTypeEnum.大于) symbol = ">";
            if (condition.Op == QueryTypeEnum.不等于) symbol = "!=";
            if (string.IsNullOrWhiteSpace(condition.Value))
                return "1=1";
            string value = condition.Value.Trim();
            // __NO_RESULT__ 刚性兜底
            if (value.StartsWith("__NO_RESULT__", StringComparison.OrdinalIgnoreCase))
                return "1=0";
            // Without groupflag the separators are space, ASCII comma, full-width comma, pipe and
            // slash.
            if (groupflag == "")
                groupflag = " ,，|/";
            foreach (var item in groupflag)
            {
                if (item.ToString() == "")
                    continue;
                // A value that is one full "yyyy-MM-dd HH:mm:ss" datetime is not split on its
                // space, so it stays one value.
                if (item.ToString() == " " && Regex.IsMatch(value, @"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$"))
                    continue;
                value = value.Replace(item.ToString(), "§");
            }
            if (value == "")
                return "1=1";
            // e.g. "A,B C" becomes "A§B§C" and then "(t0.Code = 'A' or t0.Code = 'B' or t0.Code =
            // 'C')".
            string[] vz = value.Split('§');
            foreach (string v in vz)
            {
                if (v.Trim() == "")
                    continue;
                string sv = EscapeSqlValue(v.Trim(), dbProviderType);
                // For like the value is wrapped in % on both sides, using || for Oracle and CONCAT
                // elsewhere; other operators compare with the quoted value.
                string vxx = (symbol == "like" ? (dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase) ? ("'%' || '" + sv + "' || '%'") : ("CONCAT('%', '" + sv + "','%')")) : ("'" + sv + "'"));
                // Extend "Y" reads the value from the ExtendField JSON under the column name, with
                // JSON_VALUE for Oracle and JSON_UNQUOTE/JSON_EXTRACT elsewhere.
                if (string.Equals(condition.Extend, "Y", StringComparison.OrdinalIgnoreCase))
                {
                    var jsonExprForTable = dbProviderType.Equals("Oracle", StringComparison.OrdinalIgnoreCase)
                        ? $"JSON_VALUE({tableName}.ExtendField, '$.{configs.ColumnName}')"
                        : $"JSON_UNQUOTE(JSON_EXTRACT({tableName}.ExtendField, '$.{configs.ColumnName}'))";
                    lstems.Add($"{jsonExprForTable} {symbol} {vxx}");
                }
                else
                    lstems.Add($"{tableName}.{configs.ColumnName} {symbol} {vxx}");
            }
            Whereitem += "(" + string.Join(" or ", lstems) + ")";
            return Whereitem;
        }

        /// <summary>
        /// Doubles single quotes for every provider and also doubles backslashes for MySQL; e.g.
        /// O'Brien becomes O''Brien.
        /// </summary>
        private static string EscapeSqlValue(string value, string dbProviderType)
        {
            string escaped = value;
            if (dbProviderType.Equals("MySql", StringComparison.OrdinalIgnoreCase))
                escaped = escaped.Replace("\\", "\\\\");
            return escaped.Replace("'", "''");
        }
    }
}
