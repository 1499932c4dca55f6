/*
 * Stores SQL templates, each naming a table, an insert or update type, and field and condition
 * lists kept as JSON, and exposes CRUD, schema lookup, preview and run endpoints for them. Preview
 * and run both load a template by Id and pass the request's fields and conditions to GetSql.
 * GetSql fills values that come from template queries, adds an Id and merges extension fields for
 * inserts, and turns each value into a numbered MySqlParameter through AddParameter. GetWhereSql
 * adds its parameters to the same list, so one list is shared per statement and its length sets
 * the next name. Each run is logged with its text and elapsed time.
 */
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;
using Norlavo.SYS.Core.Service;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// SQL执行池
    /// </summary>
    [ApiDescriptionSettings("自己的业务", Name = "sysExeSqlPool", Order = 100)]
    [Route("api/[Controller]")]
    public class sysExeSqlPoolService : IsysExeSqlPoolService, IDynamicApiController, ITransient
    {
        /// <summary>
        /// Log of executed statements, bound to the master database context; ExecuteSql writes one
        /// row per call.
        /// </summary>
        private readonly IRepository<sysexecsql, MasterDbContextLocator> _sysexecsqlRep;
        /// <summary>
        /// Repository of stored templates; every endpoint here reads or writes through it.
        /// </summary>
        private readonly IRepository<sysExeSqlPool> _sysExeSqlPoolRep;
        public sysExeSqlPoolService(IRepository<sysexecsql, MasterDbContextLocator> sysexecsqlRep, IRepository<sysExeSqlPool> sysExeSqlPoolRep)
        {
            _sysexecsqlRep = sysexecsqlRep;
            _sysExeSqlPoolRep = sysExeSqlPoolRep;
        }
        [HttpPost("page")]
        public async Task<PageResult<sysExeSqlPoolOutput>> Page(sysExeSqlPoolSearch input)
        {
            // Copies each search condition onto the matching property of input before filtering,
            // so conditions take the same path as the typed fields; names match case-insensitively
            // and unknown names are skipped.
            foreach (Condition condition in input.SearchParameters)
            {
                var field = condition.Field;
                var value = condition.Value;
                var currentProperty = input.GetType().GetProperty(field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (currentProperty == null) continue;
                // Enums are parsed from the value's text; other values are converted to the
                // property type with Nullable unwrapped, so "1" for Status becomes the int 1.
                if (currentProperty.PropertyType.IsEnum) value = Enum.Parse(currentProperty.PropertyType, value.ToString());
                else value = Convert.ChangeType(value, Nullable.GetUnderlyingType(currentProperty.PropertyType) ?? currentProperty.PropertyType);
                currentProperty.SetValue(input, value);
            }
            // Each filter applies only when its value is set; TableName matches by substring while
            // name and remark need an exact match. Rows sort by Status, then newest first, and are
            // projected before paging.
            var sysExeSqlPools = await _sysExeSqlPoolRep
          .Where(!string.IsNullOrEmpty(input.SqlActionName), u => u.SqlActionName == input.SqlActionName)
          .Where(input.SqlType.HasValue, u => u.SqlType == input.SqlType)
          .Where(!string.IsNullOrEmpty(input.TableName), u => u.TableName.Contains(input.TableName))
            .Where(input.Status.HasValue, u => u.Status == input.Status)
            .Where(!string.IsNullOrEmpty(input.Remark), u => u.Remark == input.Remark)
            .OrderBy(x => x.Status)
            .ThenByDescending(x => x.CreatedTime)
            .ProjectToType<sysExeSqlPoolOutput>()
            .ToADPagedListAsync(input.PageNo, input.PageSize);
            return sysExeSqlPools;
        }

        [HttpPost("add")]
        public async Task Add(AddsysExeSqlPoolInput input)
        {
            // An update template with no conditions is refused here; GetSql checks the request's
            // own conditions again at run time.
            if (input.SqlType == 0 && (input.WhereSql == null || input.WhereSql.Count == 0))
                throw Oops.Oh($"修改sql必须要有筛选条件");
            // The lists are written as JSON text after mapping because the entity keeps them as
            // strings; a null list is stored as the text null, which GetSql reads back as an empty
            // list.
            var sysExeSqlPool = input.Adapt<sysExeSqlPool>();
            sysExeSqlPool.WhereSql = JsonConvert.SerializeObject(input.WhereSql);
            sysExeSqlPool.FieldSql = JsonConvert.SerializeObject(input.FieldSql);
            await _sysExeSqlPoolRep.InsertAsync(sysExeSqlPool);
        }

        [HttpPost("delete")]
        public async Task Delete(DeletesysExeSqlPoolInput input)
        {
            // Throws D1002 when no row has the Id, so a second delete of the same Id fails.
            var sysExeSqlPool = await _sysExeSqlPoolRep.FirstOrDefaultAsync(u => u.Id == input.Id) ?? throw Oops.Oh(ErrorCode.D1002);
            await _sysExeSqlPoolRep.DeleteAsync(sysExeSqlPool);
        }

        [HttpPost("edit")]
        public async Task Update(UpdatesysExeSqlPoolInput input)
        {
            if (input.SqlType == 0 && (input.WhereSql == null || input.WhereSql.Count == 0))
                throw Oops.Oh($"修改sql必须要有筛选条件");
            // Checks that the Id exists so an unknown Id is rejected with D1002 before anything is
            // written.
            var isExist = await _sysExeSqlPoolRep.CountAsync(u => u.Id == input.Id, false);
            if (isExist == 0) throw Oops.Oh(ErrorCode.D1002);
            var sysExeSqlPool = input.Adapt<sysExeSqlPool>();
            sysExeSqlPool.WhereSql = JsonConvert.SerializeObject(input.WhereSql);
            sysExeSqlPool.FieldSql = JsonConvert.SerializeObject(input.FieldSql);
            // With ignoreNullValues, null properties on the mapped entity do not overwrite the
            // stored values.
            await _sysExeSqlPoolRep.UpdateAsync(sysExeSqlPool, ignoreNullValues: true);
        }

        [HttpPost("detail")]
        public async Task<sysExeSqlPoolOutput> Get(QueryesysExeSqlPoolInput input)
        {
            // Reads without change tracking and maps to the output shape, with FieldSql and
            // WhereSql still as JSON text.
            return (await _sysExeSqlPoolRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == input.Id)).Adapt<sysExeSqlPoolOutput>();
        }

        [HttpPost("list")]
        public async Task<List<sysExeSqlPoolOutput>> List(sysExeSqlPoolInput input)
        {
            // Returns every stored template, projected to the output shape without tracking.
            return await _sysExeSqlPoolRep.DetachedEntities.ProjectToType<sysExeSqlPoolOutput>().ToListAsync();
        }

        /// <summary>
        /// 获取Saas库的所有表
        /// </summary>
        [HttpGet("getSaasTableInfo")]
        public async Task<List<KeyValueOutPut>> GetSaasTableInfo(string tableName)
        {
            // The schema name comes from the Database key of the Saas connection string, so only
            // that schema's tables are listed.
            string connectString = App.Configuration["ConnectionStrings:SaasDBConnection"];
            var builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectString;
            // Only base tables are listed, not views; the columns are aliased key and value to
            // fill KeyValueOutPut.
            string sql = "SELECT table_name as `key`,table_comment as `value` FROM  information_schema.`TABLES` WHERE `TABLE_SCHEMA`='" + builder["Database"]?.ToString() + "' AND `TABLE_TYPE`='BASE TABLE'";
            var parameters = new List<DbParameter>();
            // An empty tableName lists all tables; otherwise it matches as a substring through a
            // LIKE parameter, so "user" becomes %user%.
            if (!string.IsNullOrEmpty(tableName))
            {
                sql += " AND table_name like @tableName";
                parameters.Add(new MySqlParameter("@tableName", "%" + tableName + "%"));
            }
            var tableInfos = await _sysExeSqlPoolRep.SqlQueryAsync<KeyValueOutPut>(sql, parameters.ToArray());
            return tableInfos;
        }

        /// <summary>
        /// 获取Saas库表的所有字段
        /// </summary>
        [HttpGet("getSaasFieldInfo")]
        public async Task<List<KeyValueOutPut>> GetSaasFieldInfo(string tableName)
        {
            // A table name is required because columns are listed for one exact table.
            if (string.IsNullOrEmpty(tableName))
            {
                throw Oops.Oh("请选择表名称");
            }
            string connectString = App.Configuration["ConnectionStrings:SaasDBConnection"];
            var builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectString;
            // Column names become keys and column comments values; GetSql uses this to see whether
            // an insert target has Id and ExtendField columns.
            string sql = "SELECT COLUMN_NAME as `key`,COLUMN_COMMENT as `value` FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = '" + builder["Database"]?.ToString() + "' AND TABLE_NAME = @tableName;";
            
            var tableInfos = await _sysExeSqlPoolRep.SqlQueryAsync<KeyValueOutPut>(sql, new MySqlParameter("@tableName", tableName));
            return tableInfos;
        }

        [HttpPost("getExecuteSQL")]
        public async Task<GetExecuteSQLOutPut> GetExecuteSQL(ExecuteSqlInput input)
        {
            // Builds the statement without running it so the caller can preview it; GetSql also
            // fills the parameter list used below.
            var sqlPool = await _sysExeSqlPoolRep.DetachedEntities.FirstOrDefaultAsync(a => a.Id == input.Id)??throw Oops.Oh("未查到此信息"); 
            var parameters = new List<MySqlParameter>();
            GetExecuteSQLOutPut result =new GetExecuteSQLOutPut { SqlStr = await GetSql(sqlPool, input, parameters)};
            // An insert always reports one affected row; SqlType values other than 1 and 0 are
            // rejected.
            if (sqlPool.SqlType==1)
            {
                result.ImpactRow = 1;
            }
            else if(sqlPool.SqlType == 0)
            {
                // For an update, the request's conditions are rebuilt into a SELECT that shows the
                // rows it would change; GetWhereSql appends new parameters after those GetSql
                // added, so the names do not collide with earlier ones.
                string selectSql = "SELECT * FROM " + sqlPool.TableName + " WHERE " + GetWhereSql(input.WhereSql, parameters);
                var db = Db.GetSqlRepository();
                DataTable data = await db.SqlQueryAsync(selectSql, parameters.ToArray());
                // ImpactData gets the matched rows as JSON text and ImpactRow their count.
                result.ImpactData = JsonConvert.SerializeObject(data);
                result.ImpactRow= data.Rows.Count;
            }
            else
            {
                throw Oops.Oh("未知的sql类型");
            }
            return result;
        }
        [HttpPost("executeSQL")]
        public async Task<ExecuteSqlOutPut> ExecuteSql(ExecuteSqlInput input)
        {
            var sqlPool = await _sysExeSqlPoolRep.DetachedEntities.FirstOrDefaultAsync(a => a.Id == input.Id)??throw Oops.Oh("未查到此信息");
            var parameters = new List<MySqlParameter>();
            // Builds the statement through the same GetSql path as getExecuteSQL, then runs it as
            // a non-query.
            string sql = await GetSql(sqlPool, input, parameters);
            long exectime = 0;
            var db = Db.GetSqlRepository();
            // Only the statement itself is timed; building it and writing the log fall outside the
            // measured span.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int exeSql = await db.SqlNonQueryAsync(sql, parameters.ToArray());
            exectime = sw.ElapsedMilliseconds;
            sw.Stop();
            // The logged text holds parameter names such as @p0, not the bound values, along with
            // the template Id, elapsed milliseconds and the current user's name and account.
            var model = new sysexecsql()
            {
                SqlActionId = input.Id,
                SqlText = sql,
                ExeTime = exectime,
                SqlExeDesc = CurrentUserInfo.Name+"("+ CurrentUserInfo.Account+")执行了sql语句【"+ sql + "】"
            };
            // InsertNowAsync saves the log row at once instead of waiting for a later save.
            await _sysexecsqlRep.InsertNowAsync(model);
            // Success means at least one row changed, so an update that matches nothing reports
            // false.
            return new ExecuteSqlOutPut() { ImpactRow = exeSql, IsSuccessful= exeSql>0 };
        }
        /// <summary>
        /// 获取执行sql的语句
        /// </summary>
        /// <param name="sqlPool">sql池</param>
        /// <param name="input">输入参数</param>
        /// <param name="parameters">语句的参数（值都以参数传入）</param>
        /// <returns>返回sql语句</returns>
        private async Task<string> GetSql(sysExeSqlPool sqlPool, ExecuteSqlInput input, List<MySqlParameter> parameters)
        {
            string sql = "";
            var db = Db.GetSqlRepository();
            // 赋值类型为sql的字段和条件，执行的是模板里配置的sql，而不是请求带来的文本
            var poolFields = JsonConvert.DeserializeObject<List<SysExeFieldSqlDto>>(sqlPool.FieldSql ?? "[]") ?? new List<SysExeFieldSqlDto>();
            // Conditions from all template groups are flattened so each can be looked up by field
            // name alone; when a name repeats, the first match is used.
            var poolWheres = (JsonConvert.DeserializeObject<List<WhereParentData>>(sqlPool.WhereSql ?? "[]") ?? new List<WhereParentData>()).SelectMany(a => a.Data ?? new List<SysExeWhereSqlDto>()).ToList();
            // For each request field whose value comes from SQL, the template's query for that
            // field name runs and its first result becomes the value; the request's own FieldValue
            // is discarded, and a field the template lacks fails the request.
            foreach (SysExeFieldSqlDto item in input.FieldSql.FindAll(a => a.ValueType == 2))
            {
                var _sql = poolFields.FirstOrDefault(a => a.FieldName == item.FieldName && a.ValueType == 2)?.FieldValue ?? throw Oops.Oh($"模板未配置字段{item.FieldName}的sql");
                // A query with no rows gives null, which later binds as an empty string, or as
                // NULL for an array field.
                var _fieldValue = await db.SqlQueryAsync<string>(_sql);
                item.FieldValue = _fieldValue.FirstOrDefault();
            }
            // Condition values from SQL are resolved the same way, group by group, before any
            // statement text is built.
            foreach (WhereParentData w in input.WhereSql ?? new List<WhereParentData>())
            {
                foreach (SysExeWhereSqlDto data in w.Data.FindAll(a => a.JudgeType == 2))
                {
                    var _sql = poolWheres.FirstOrDefault(a => a.FieldName == data.FieldName && a.JudgeType == 2)?.WhereValue ?? throw Oops.Oh($"模板未配置条件{data.FieldName}的sql");
                    var _whereValue = await db.SqlQueryAsync<string>(_sql);
                    data.WhereValue = _whereValue.FirstOrDefault();
                }
            }
            
            // Inserts get extra fields, chosen by the target table's columns.
            if (sqlPool.SqlType == 1)
            {             
                //查询表是否有Id以及扩展字段
                var fieldInfos = await GetSaasFieldInfo(sqlPool.TableName);
                // When the table has an Id column, a new id from YitIdHelper is added as a
                // fixed-value number field.
                if(fieldInfos.Find(a=>a.Key== "Id")!=null)
                { input.FieldSql.Add(new SysExeFieldSqlDto() { DataType = 1, FieldName = "Id", IsExtendField = false, ValueType = 1, FieldValue = YitIdHelper.NextId().ToString() }); }
                // When the table has an ExtendField column, extension fields are merged into one
                // JSON object: arrays become the text of a JSON array, numbers become long, others
                // stay text. For example color "red" as text and size "3" as a number give
                // {"color":"red","size":3}; a repeated name makes Dictionary.Add throw, and a
                // non-integer number fails long.Parse.
                if (fieldInfos.Find(a => a.Key == "ExtendField") != null)
                {
                    var extendFieldInfos = input.FieldSql.FindAll(a => a.IsExtendField);
                    if (extendFieldInfos != null&&extendFieldInfos.Count()>0)
                    {
                        Dictionary<string, object> extendData = new Dictionary<string, object>();
                        foreach (var item in extendFieldInfos)
                        {
                            extendData.Add(item.FieldName, item.DataType == 3 ? JsonConvert.SerializeObject(item.FieldValue.Split(',')) : item.DataType==1? (object)long.Parse(item.FieldValue) : item.FieldValue);
                        }
                        // An ExtendField already in the request is overwritten with the merged
                        // object; otherwise one is added as a text field.
                        var extendField = input.FieldSql.Find(a => a.FieldName  == "ExtendField");
                        if (extendField !=null)
                        {
                            extendField.FieldValue = JsonConvert.SerializeObject(extendData);
                        }
                        else
                        {
                            input.FieldSql.Add(new SysExeFieldSqlDto() { FieldName = "ExtendField", DataType = 2, IsExtendField = false, FieldValue = JsonConvert.SerializeObject(extendData) });
                        }

                        // The source extension fields are removed so each is written only inside
                        // the merged ExtendField value.
                        input.FieldSql.RemoveAll(a => a.IsExtendField);
                    }
                }
            }
            // Each field value is replaced by the name of a new parameter, so values are bound
            // rather than written into the text; arrays bind as JSON array text, so "a,b" binds as
            // ["a","b"], and a null non-array value binds as an empty string.
            foreach (SysExeFieldSqlDto item in input.FieldSql)
            {
                if (item.DataType == 3)
                {
                    item.FieldValue = AddParameter(parameters, item.FieldValue == null ? null : JsonConvert.SerializeObject(item.FieldValue.Split(',')));
                }
                else
                {
                    item.FieldValue = AddParameter(parameters, item.FieldValue ?? "");
                }
                // Extension fields still present here, as in updates or inserts into a table
                // without ExtendField, are written with json_set on ExtendField at path $.name;
                // with no earlier parameters, size becomes ExtendField =
                // json_set(ExtendField,@p1,@p0).
                if (item.IsExtendField)
                {
                    var _fieldName = item.FieldName;
                    item.FieldName = "ExtendField";
                    item.FieldValue = $"json_set(ExtendField,{AddParameter(parameters, "$." + _fieldName)},{item.FieldValue})";
                }
            }
            // Column names are quoted and listed in the same order as their parameter names or
            // json_set expressions.
            if (sqlPool.SqlType == 1)
                sql = $"INSERT INTO {sqlPool.TableName} ({string.Join(',', input.FieldSql.Select(a => QuoteName(a.FieldName)))}) VALUES({string.Join(',', input.FieldSql.Select(a => a.FieldValue))})";
            else if (sqlPool.SqlType == 0)
            {
                // Update refuses a request without conditions, whatever the template stores, so an
                // update never runs without a condition list.
                if (input.WhereSql == null || input.WhereSql.Count == 0)
                    throw Oops.Oh($"为防止误操作，修改数据必须有筛选条件");
                //解析条件
                List<string> updateFieldSql = new List<string>();
                foreach (var item in input.FieldSql)
                {
                    updateFieldSql.Add(QuoteName(item.FieldName) + " = " + item.FieldValue);
                }

                // GetWhereSql appends its parameters after the field ones, so two fields and one
                // condition give SET using @p0 and @p1 and WHERE using @p2.
                sql = $"UPDATE {sqlPool.TableName} SET {string.Join(',', updateFieldSql)} WHERE {GetWhereSql(input.WhereSql, parameters)}";
            }
            else
            {
                throw Oops.Oh("未知的sql类型");
            }
            return sql;
        }

        /// <summary>
        /// 把值加为语句的参数，返回参数名
        /// </summary>
        private static string AddParameter(List<MySqlParameter> parameters, object value)
        {
            // Names follow the list length, so @p0, @p1 and so on stay unique only while every
            // parameter of a statement goes through this method on the same list; a null value
            // binds as DBNull.
            var name = "@p" + parameters.Count;
            parameters.Add(new MySqlParameter(name, value ?? DBNull.Value));
            return name;
        }

        /// <summary>
        /// 字段名加反引号
        /// </summary>
        private static string QuoteName(string name) => "`" + name.Replace("`", "``") + "`";

        private string GetWhereSql(List<WhereParentData> exeWhereSqlDto, List<MySqlParameter> parameters)
        {
            var exeWhereSql = exeWhereSqlDto.Adapt<List<WhereParentData>>();
            string whereSql = "";
            for (int i = 0; i < exeWhereSql.Count; i++)
            {
                string childWhereSql = "";
                for (int j = 0; j < exeWhereSql[i].Data.Count; j++)
                {
                    // Text values bind whole, commas included, as one parameter; numbers and
                    // arrays are split on commas into one parameter each, so "1,2,3" becomes
                    // @p0,@p1,@p2. Every item adds at least one parameter, IS NULL ones included.
                    if (exeWhereSql[i].Data[j].DataType == 2)
                    {
                        exeWhereSql[i].Data[j].WhereValue = AddParameter(parameters, exeWhereSql[i].Data[j].WhereValue ?? "");
                    }
                    else
                    {
                        // 数值和数组的值可以是逗号分隔的多个值（用于 in）
                        exeWhereSql[i].Data[j].WhereValue = string.Join(",", (exeWhereSql[i].Data[j].WhereValue ?? "").Split(',').Select(v => AddParameter(parameters, v)));
                    }
                    // Extension fields are read from ExtendField by JSON path; arrays keep the raw
                    // JSON value while others are unquoted so they compare as plain text.
                    if (exeWhereSql[i].Data[j].IsExtendField)
                    {
                        exeWhereSql[i].Data[j].FieldName = exeWhereSql[i].Data[j].DataType == 3
                            ? "JSON_EXTRACT(ExtendField," + AddParameter(parameters, "$." + exeWhereSql[i].Data[j].FieldName) + ")"
                            : "JSON_UNQUOTE(JSON_EXTRACT(ExtendField," + AddParameter(parameters, "$." + exeWhereSql[i].Data[j].FieldName) + "))";
                    }
                    else
                    {
                        exeWhereSql[i].Data[j].FieldName = QuoteName(exeWhereSql[i].Data[j].FieldName);
                    }
                    // Symbols 7 and 8 ignore the value, and any code outside 1 to 8 fails the
                    // request.
                    switch (exeWhereSql[i].Data[j].JudgeSymbol)
                    {
                        case 4:
                            childWhereSql = childWhereSql + exeWhereSql[i].Data[j].FieldName + " < " + exeWhereSql[i].Data[j].WhereValue;
                            break;
                        case 5:
                            childWhereSql = childWhereSql + exeWhereSql[i].Data[j].FieldName + " <= " + exeWhereSql[i].Data[j].WhereValue;
                            break;
                        case 2:
                            childWhereSql = childWhereSql + exeWhereSql[i].Data[j].FieldName + " > " + exeWhereSql[i].Data[j].WhereValue;
                            break;
                        case 3:
                            childWhereSql = childWhereSql + exeWhereSql[i].Data[j].FieldName + " >= " + exeWhereSql[i].Data[j].WhereValue;
                            break;
                        case 1:
                            childWhereSql = childWhereSql + exeWhereSql[i].Data[j].FieldName + " = " + exeWhereSql[i].Data[j].WhereValue;
                            break;
                        case 6:
                            childWhereSql = childWhereSql + exeWhereSql[i].Data[j].FieldName + " in (" + exeWhereSql[i].Data[j].WhereValue + ")";
                            break;
                        case 8:
                            childWhereSql = childWhereSql + exeWhereSql[i].Data[j].FieldName + " IS NOT NULL";
                            break;
                        case 7:
                            childWhereSql = childWhereSql + exeWhereSql[i].Data[j].FieldName + " IS NULL";
                            break;
                        default:
                            throw Oops.Oh("未知的判断运算符");
                    }
                    // The joiner after an item comes from that item and is skipped after the last
                    // item.
                    if (j < exeWhereSql[i].Data.Count - 1 && exeWhereSql[i].Data[j].BetweenType == 1)
                    {
                        childWhereSql = childWhereSql + " AND ";
                    }
                    else if (j < exeWhereSql[i].Data.Count - 1 && exeWhereSql[i].Data[j].BetweenType == 2)
                    {
                        childWhereSql = childWhereSql + " OR ";
                    }
                }
                if (i < exeWhereSql.Count - 1 && exeWhereSql[i].BetweenType == 1)
                {
                    whereSql = whereSql + " (" + childWhereSql + ") AND ";
                }
                else if (i < exeWhereSql.Count - 1 && exeWhereSql[i].BetweenType == 2)
                {
                    whereSql = whereSql + " (" + childWhereSql + ") OR ";
                }
                else
                {whereSql = whereSql + " (" + childWhereSql + ") ";
                }
                
            }
            // An empty group list yields an empty string; both update paths reach this only after
            // GetSql has rejected an empty list.
            return whereSql;
        }
    }
    /// <summary>
    /// Pairs an object type code, listed on ObjectType, with an object Id and the record's own Id.
    /// </summary>
    public class SysFileObjectDto
    {
        /// <summary>
        /// 对象类型;1-sys_file_category（附件类别）-附件类别 2-baseequipment（基础设备）-附件类别 3-levelalarm（报警等级）-附件类别 4-ysensoralarm（传感器告警明细）-新增传感器定义
        /// </summary>
        public int ObjectType { get; set; }

        /// <summary>
        /// 对象ID
        /// </summary>
        public long  ObjectId { get; set; }

        /// <summary>
        /// 主键
        /// </summary>
        public  long Id { get; set; }
    }
}
