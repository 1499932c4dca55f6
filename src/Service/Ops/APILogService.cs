/*
 * Serves a paged list of ApiLog records through FreeSql. Page resolves an IFreeSql from the
 * service provider, then adds one WHERE clause per search condition through BuildDynamicQuery. It
 * counts the matches, takes the requested page newest first by CreateTime, and fills a PageResult
 * with the rows and totals. BuildDynamicQuery capitalizes each field name and accepts only word
 * characters. Compared values are passed as a bound @value parameter, except date-like values in
 * range comparisons, which are inlined as a toDateTime64 expression.
 */
using NLogUtilityTool.Dto;
using System.Text.RegularExpressions;

namespace Norlavo.SYS.Application.Service.Ops
{
    /// <summary>
    /// Api日志服务
    /// </summary>
    [ApiDescriptionSettings(new[] { "ApiLogService" }, Name = "Api日志服务", Order = 100)]
    [Route("api/InterfaceApiLog")]
    public class ApiLogService : IDynamicApiController, ITransient, IPrivateDependency
    {
        private readonly IServiceProvider _serviceProvider;
        public ApiLogService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }
        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("Page")]
        public async Task<PageResult<ApiLog>> Page(PageInputBase input)
        {
            // The database client is resolved at call time rather than injected, so each Page call
            // gets whatever IFreeSql the container provides.
            IFreeSql fsql = _serviceProvider.GetRequiredService<IFreeSql>();
            var query = fsql.Select<ApiLog>();
            query = BuildDynamicQuery<ApiLog>(query,input.SearchParameters);
            // Count(out total) records the number of rows matching the filters, independent of the
            // page size, before the page slice is taken.
            var result = await query.Count(out var total).Page(input.PageNo, input.PageSize)
                 .OrderByDescending(x => x.CreateTime).ToListAsync();
            PageResult<ApiLog> pageResult = new PageResult<ApiLog>();
            pageResult.Rows = result;
            pageResult.TotalRows = (int)total;
            // Example: 45 matching rows with PageSize 20 gives ceil(2.25) = 3 pages, and 0 rows
            // gives 0 pages.
            pageResult.TotalPage = (int)Math.Ceiling((double)total / input.PageSize);
            pageResult.PageNo = input.PageNo;
            pageResult.PageSize = input.PageSize;
            return pageResult;
        }

        #region 私有方法

        /// <summary>
        /// 构建动态查询条件
        /// </summary>
        /// <typeparam name="T">实体类型</typeparam>
        /// <param name="query">FreeSql查询对象</param>
        /// <param name="conditions">查询条件集合</param>
        /// <returns>构建了查询条件的FreeSql查询对象</returns>
        private FreeSql.ISelect<T> BuildDynamicQuery<T>(FreeSql.ISelect<T> query, List<Condition> conditions) where T : class
        {
            // 遍历每一个查询条件
            foreach (var item in conditions)
            {
                // 规范化字段名称：确保首字母大写，获取处理后的字段名称
                var colName = string.IsNullOrWhiteSpace(item.Field) ? "" : item.Field.Trim().Substring(0, 1).ToUpper() + item.Field.Trim().Substring(1, item.Field.Trim().Length - 1);

                // 如果字段名称不为空且合法，则构建查询条件
                if (!string.IsNullOrEmpty(colName) && Regex.IsMatch(colName, @"^\w+$"))
                {
                    // 尝试将条件值解析为DateTime类型，用于时间类型字段的查询
                    DateTime v = DateTime.Now;
                    // By this point the field name has been trimmed and its first letter
                    // upper-cased ("createTime" becomes "CreateTime"). It was also checked against
                    // ^\w+$, so spaces or operators in Field skip the condition entirely. A null
                    // Value stays null here.
                    string value = item.Value?.ToString();
                    // When the value parses as a date, it is rewritten as yyyy-MM-dd HH:mm:ss and
                    // inlined into toDateTime64(...,3) with precision 3. Otherwise the @value
                    // parameter is used. Only the four range operators below read condVal.
                    string condVal = DateTime.TryParse(value, out v) ?
                        $"toDateTime64('{v.ToString("yyyy-MM-dd HH:mm:ss")}',3)" : "@value";
                    // 根据查询类型构建相应的SQL查询语句
                    switch (item.Op)
                    {
                        case QueryTypeEnum.EQ:
                            // Equality always binds the raw string, even when it looks like a
                            // date.
                            query = query.Where($"{colName} = @value", new { value });
                            break;
                        case QueryTypeEnum.NOT_EQUAL:
                            query = query.Where($"{colName} <> @value", new { value }); // 不等于查询
                            break;
                        case QueryTypeEnum.GT:
                            // The anonymous value object is passed for every range operator, but
                            // the SQL only references it when condVal is "@value".
                            query = query.Where(colName + " > " + condVal, new { value }); // 大于查询
                            break;
                        case QueryTypeEnum.GE:
                            query = query.Where(colName + " >= " + condVal, new { value }); // 大于等于查询
                            break;
                        case QueryTypeEnum.LT:
                            query = query.Where(colName + " < " + condVal, new { value }); // 小于查询
                            break;
                        case QueryTypeEnum.LE:
                            query = query.Where(colName + " <= " + condVal, new { value }); // 小于等于查询
                            break;
                        case QueryTypeEnum.LIKE:
                            // The value is wrapped in wildcards: "abc" becomes "%abc%", matching
                            // any value that contains abc. A "%" or "_" inside the input also acts
                            // as a wildcard.
                            query = query.Where($"{colName} LIKE @value", new { value = $"%{value}%" }); // 模糊查询
                            break;
                        case QueryTypeEnum.NOT_LIKE:
                            query = query.Where($"{colName} NOT LIKE @value", new { value = $"%{value}%" }); // 模糊不匹配
                            break;
                        case QueryTypeEnum.LEFT_LIKE:
                            // "%abc" matches values that end with abc.
                            query = query.Where($"{colName} LIKE @value", new { value = $"%{value}" }); // 左模糊匹配
                            break;
                        case QueryTypeEnum.RIGHT_LIKE:
                            // "abc%" matches values that start with abc.
                            query = query.Where($"{colName} LIKE @value", new { value = $"{value}%" }); // 右模糊匹配
                            // An Op not handled by any case adds no filter for that condition.
                            break;
                            // 默认情况下不进行任何操作
                    }
                }
            }
            // 返回构建了查询条件的查询对象
            return query;
        }


        #endregion

    }
}
