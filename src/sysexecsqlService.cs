/*
 * Serves SQL execution records over HTTP and runs SQL on behalf of a pool template. Page joins
 * each record to its template for the name and type, while Add, Delete, Update, Get and List touch
 * the records alone. execSql runs caller-given statements, and dynamicExecSql builds UPDATE
 * statements on the template's table. Both go through ExecuteAndLog, which runs one statement and
 * then inserts a record of it, and BuildCondition supplies the WHERE text for dynamicExecSql.
 */
using Furion.DatabaseAccessor;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;
using Microsoft.AspNetCore.Mvc;
using Furion.DependencyInjection;
using Mapster;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace Norlavo.SYS.Application
{
    [ApiDescriptionSettings("自己的业务", Name = "sysexecsql", Order = 100)]
    [Route("api/[Controller]")]
    public class sysexecsqlService : IsysexecsqlService, IDynamicApiController, ITransient
    {

        /// <summary>
        /// Execution records, bound to MasterDbContextLocator; written by Add, Update and Delete,
        /// and after every executed statement.
        /// </summary>
        private readonly IRepository<sysexecsql, MasterDbContextLocator> _sysexecsqlRep;
        /// <summary>
        /// Templates, only read: by Page for the join and by dynamicExecSql for TableName.
        /// </summary>
        private readonly IRepository<sysExeSqlPool> _sysExeSqlPoolRep;

        public sysexecsqlService(
            IRepository<sysexecsql, MasterDbContextLocator> sysexecsqlRep,
            IRepository<sysExeSqlPool> sysExeSqlPoolRep)
        {
            _sysexecsqlRep = sysexecsqlRep;
            _sysExeSqlPoolRep = sysExeSqlPoolRep;
        }

        /// <summary>
        /// 分页查询Action  SQL 执行 表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("page")]
        public async Task<PageResult<sysexecsqlOutput>> Page(sysexecsqlSearch input)
        {
            // Inner join on SqlActionId = template Id, so records without a matching template are
            // left out, and each Where(condition, predicate) applies only when its condition is
            // true. Rows sort by Status ascending, then by newest CreatedTime first, and a null
            // TenantId becomes 0.
            var store = await _sysexecsqlRep.DetachedEntities
                .Join(_sysExeSqlPoolRep.DetachedEntities, w => w.SqlActionId, e => e.Id, (w, e) => new { w, e })
                .Where(input.SqlActionId != null, u => u.e.Id == input.SqlActionId)
                .Where(!string.IsNullOrEmpty(input.SqlExeDesc), u => u.w.SqlExeDesc.Contains(input.SqlExeDesc))
                .Where(!string.IsNullOrEmpty(input.SqlActionName), u => u.e.SqlActionName.Contains(input.SqlActionName))
                .OrderBy(x => x.w.Status).ThenByDescending(x => x.w.CreatedTime)
                .Select(x => new sysexecsqlOutput
                {
                    Id = x.w.Id,
                    SqlActionId = x.e.Id,
                    Status = x.w.Status,
                    SqlActionName = x.e.SqlActionName,
                    SqlType = x.e.SqlType,
                    SqlText = x.w.SqlText,
                    SqlExeDesc = x.w.SqlExeDesc,
                    Remark = x.w.Remark,
                    TenantId = x.w.TenantId ?? 0,
                    ExeTime = x.w.ExeTime
                })
                .ToADPagedListAsync(input.PageNo, input.PageSize);
            return store;
        }

        /// <summary>
        /// 增加Action  SQL 执行 表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("add")]
        public async Task Add(AddsysexecsqlInput input)
        {
            var entity = input.Adapt<sysexecsql>();
            await _sysexecsqlRep.InsertAsync(entity);
        }

        /// <summary>
        /// 执行SQL
        /// </summary>
        /// <param name="input"></param>
        [UnitOfWork(true)]
        [HttpPost("execSql")]
        public async Task execSql(bizexecsqlInput input)
        {
            // SqlList 的语句按顺序执行，每条记一条执行记录
            foreach (var sql in input.SqlList ?? new List<string>())
            {
                // A throwing statement ends the loop, so later statements do not run.
                await ExecuteAndLog(input.Id, sql, null);
            }
        }

        /// <summary>
        /// 执行一条 SQL 并记入执行记录（SqlActionId 为 SQL 模板Id）
        /// </summary>
        private async Task ExecuteAndLog(long sqlActionId, string sql, string remark, params object[] parameters)
        {
            // The stopwatch is read while building the log record, after the statement finishes,
            // so ExeTime counts milliseconds of the statement alone.
            var stopwatch = Stopwatch.StartNew();
            await Db.GetSqlRepository().SqlNonQueryAsync(sql, parameters);
            // Status is not set and keeps the entity default; SqlExeDesc joins the current user's
            // name and account with the full statement.
            await _sysexecsqlRep.InsertAsync(new sysexecsql
            {
                SqlActionId = sqlActionId,
                SqlText = sql,
                ExeTime = stopwatch.ElapsedMilliseconds,
                Remark = remark,
                SqlExeDesc = CurrentUserInfo.Name + "(" + CurrentUserInfo.Account + ")执行了sql语句【" + sql + "】"
            });
        }

        /// <summary>
        /// 查找字符串中第 num+1 次出现指定字符的位置
        /// </summary>
        /// <param name="str"></param>
        /// <param name="cha"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        private int findstr(string str, string cha, int num)
        {
            // Finds the first match, then searches num more times from just past the previous hit:
            // for "a,b,c", "," and num 1 it gets 1, then 3.
            var x = str.IndexOf(cha);
            for (int i = 0; i < num; i++)
            {
                x = str.IndexOf(cha, x + 1);
            }

            return x;

        }

        /// <summary>
        /// Only index 0 lacks the leading and, so the strings concatenate in order into one
        /// expression. With "in" the value goes unquoted inside parentheses, as in Id in (1,2);
        /// otherwise key Status, operator = and value 1 at index 1 give " and Status = '1' ".
        /// </summary>
        private string BuildCondition(updatesqllist item, int index)
        {
            var strWhere = string.Empty;
            if (index == 0)
            {
                if (item.cOperator == "in")
                {
                    strWhere = $" {item.key} {item.cOperator} ({item.value}) ";
                }
                else
                {
                    strWhere = $" {item.key} {item.cOperator} '{item.value}' ";
                }
            }
            else
            {
                if (item.cOperator == "in")
                {
                    strWhere = $" and {item.key} {item.cOperator} ({item.value}) ";
                }
                else
                {
                    strWhere += $" and {item.key} {item.cOperator} '{item.value}' ";
                }
            }

            return strWhere;

        }

        /// <summary>
        /// 动态SQL执行
        /// </summary>
        /// <param name="input"></param>
        [UnitOfWork(true)]
        [HttpPost("dynamicexecSql")]
        public async Task dynamicExecSql(bizexecsqlInput input)
        {
            // 每组在 SQL 模板的表上组成一条 UPDATE：updatesqllist 为 SET 项（值以参数 @p0、@p1… 传入），wheresqllist 为条件，updatesqlInfo 记为备注
            var sqlPool = await _sysExeSqlPoolRep.DetachedEntities.FirstOrDefaultAsync(a => a.Id == input.Id) ?? throw Oops.Oh("未查到此信息");
            // A null updatesqllist or wheresqllist makes Select throw ArgumentNullException before
            // that group's statement runs.
            foreach (var group in (input.updateList ?? new List<updateList>()).OrderBy(g => g.groupindex))
            {
                // Placeholders follow item position, so items Name and Age give "Name = @p0,Age =
                // @p1", matching the value array built in the same order below.
                var setSql = string.Join(",", group.updatesqllist.Select((s, i) => $"{s.key} = @p{i}"));
                // Condition values go into the text through BuildCondition, not as parameters.
                var whereSql = string.Concat(group.wheresqllist.Select((w, i) => BuildCondition(w, i)));
                await ExecuteAndLog(input.Id, $"UPDATE {sqlPool.TableName} SET {setSql} WHERE {whereSql}", group.updatesqlInfo, group.updatesqllist.Select(s => (object)s.value).ToArray());
            }
        }

        /// <summary>
        /// 删除Action  SQL 执行 表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("delete")]
        public async Task Delete(DeletesysexecsqlInput input)
        {
            // A missing Id throws ErrorCode.D1002, and nothing is deleted.
            var entity = await _sysexecsqlRep.FirstOrDefaultAsync(u => u.Id == input.Id) ?? throw Oops.Oh(ErrorCode.D1002);
            await _sysexecsqlRep.DeleteAsync(entity);
        }

        /// <summary>
        /// 更新Action  SQL 执行 表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("edit")]
        public async Task Update(UpdatesysexecsqlInput input)
        {
            // An unknown Id throws ErrorCode.D1002 before any mapping or write.
            var notExist = await _sysexecsqlRep.CountAsync(u => u.Id == input.Id, false) == 0;
            if (notExist) throw Oops.Oh(ErrorCode.D1002);
            var entity = input.Adapt<sysexecsql>();
            // The entity comes from the input, not the database; with ignoreNullValues, properties
            // that are null are left out of the update.
            await _sysexecsqlRep.UpdateAsync(entity, ignoreNullValues: true);
        }

        /// <summary>
        /// 获取Action  SQL 执行 表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("detail")]
        public async Task<sysexecsqlOutput> Get(QueryesysexecsqlInput input)
        {
            // Unlike Delete and Update, this method does not check for a missing Id.
            return (await _sysexecsqlRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == input.Id)).Adapt<sysexecsqlOutput>();
        }

        /// <summary>
        /// 获取Action  SQL 执行 表列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("list")]
        public async Task<List<sysexecsqlOutput>> List(sysexecsqlInput input)
        {
            // input is never read; every record comes back unpaged and without the template join
            // that Page does.
            return await _sysexecsqlRep.DetachedEntities.ProjectToType<sysexecsqlOutput>().ToListAsync();
        }
    }
}
