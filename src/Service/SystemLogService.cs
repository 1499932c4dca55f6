/*
 * Serves paged reads of several log tables (request, exception, change, API, data-hub API and
 * email logs) over POST routes. Each endpoint resolves IFreeSql at call time, starts a select on
 * its log entity and narrows it with filters. It then counts the matching rows before paging,
 * orders them newest first by CreateTime and wraps rows and counts in a PageResult. Most endpoints
 * turn their input DTO into equality filters by reflection through BuildDynamicQuery; the data-hub
 * endpoint lists its filters by hand instead. The CreateTime window applies only when both
 * SearchBeginTime and SearchEndTime are non-empty, and both bounds are inclusive.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreeSql;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using NLogUtilityTool.Dto;
using Norlavo.SYS.Application.Service.Dto;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity.Log;

namespace Norlavo.SYS.Application.Service
{
    /// <summary>
    /// 系统日志服务
    /// </summary>
    [ApiDescriptionSettings("Ops", Name = "系统日志服务", Order = 100)]
    [Route("api/SystemLog")]
    public class SystemLogService : IDynamicApiController, ITransient
    {
        /// <summary>
        /// The provider is kept instead of an IFreeSql instance, so every endpoint fetches the ORM
        /// through GetRequiredService when it runs; that call throws if no IFreeSql is registered.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Receives the provider through dependency injection; the service is registered as
        /// transient via ITransient.
        /// </summary>
        public SystemLogService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// 动态条件
        /// </summary>
        private ISelect<T> BuildDynamicQuery<T, T2>(ISelect<T> query, T2 entity) where T : class
        {
            // Only properties with a non-null, non-empty value add a filter, so unset nullable or
            // reference fields and empty strings leave the query open; a value-type property (int,
            // DateTime) is never null and always filters, e.g. PageNo = 1 becomes "PageNo = '1'".
            foreach (var item in typeof(T2).GetProperties())
            {
                // Properties typed as ICollection<T>, or as any class other than string (lists,
                // arrays, nested DTOs), cannot stand for a single column value, so they yield no
                // filter.
                if ((item.PropertyType.IsGenericType && item.PropertyType.GetGenericTypeDefinition() == typeof(ICollection<>))
                    || (item.PropertyType.IsClass && item.PropertyType != typeof(string)))
                {
                    //如果是集合跳过
                    continue;
                }
                // GetProperties also returns inherited properties; only those declared directly on
                // the input DTO type are turned into filters.
                if (item.DeclaringType != typeof(T2))
                {
                    continue;
                }
                // The property name is later used verbatim as the column name, so a filterable DTO
                // property must match a column of the entity's table exactly.
                var value = item.GetValue(entity);
                if (value != null && (value is not string text || text != ""))
                {
                    // The column name is backtick-quoted and the value is passed as the bound
                    // parameter @value, with every Where ANDed onto the query. A bool becomes "1"
                    // or "0", a DateTime is formatted to whole seconds ("yyyy-MM-dd HH:mm:ss", so
                    // milliseconds drop out) and anything else uses ToString.
                    query = query.Where($"`{item.Name}` = @value", new { value = value is bool b ? (b ? "1" : "0") : value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : value.ToString() });
                }
            }
            // The returned query still has to be chained with the time window, count and paging by
            // the caller.
            return query;
        }

        /// <summary>
        /// API日志分页
        /// </summary>
        [HttpPost("SystemRequestLogPage")]
        public async Task<PageResult<SystemRequestLog>> SystemRequestLogPage(SystemRequestLogInputDto input)
        {
            // Resolved per call from the stored provider rather than held in a field.
            var fsql = _serviceProvider.GetRequiredService<IFreeSql>();
            ISelect<SystemRequestLog> query = fsql.Select<SystemRequestLog>();
            // Reflection filters from the DTO are applied first, and the optional time window is
            // then ANDed onto them.
            query = BuildDynamicQuery(query, input);
            // Filled by Count(out total) while the chain below runs.
            long total = 0;
            // Count sits before Page, so total covers all matching rows rather than one page.
            // DateTime.Parse throws if either search string is non-empty but not a parsable date.
            var result = await query
                 .WhereIf(!string.IsNullOrEmpty(input.SearchBeginTime) && !string.IsNullOrEmpty(input.SearchEndTime),
                     a => a.CreateTime >= DateTime.Parse(input.SearchBeginTime) && a.CreateTime <= DateTime.Parse(input.SearchEndTime))
                 .Count(out total)
                 .Page(input.PageNo, input.PageSize)
                 .OrderByDescending(x => x.CreateTime)
                 .ToListAsync();

            var pageResult = new PageResult<SystemRequestLog>();
            pageResult.Rows = result;
            // The long count is narrowed to int for the result.
            pageResult.TotalRows = (int)total;
            // Rounds the page count up: 45 rows with PageSize 20 gives 45 / 20 = 2.25, so
            // TotalPage is 3; 0 rows gives 0.
            pageResult.TotalPage = (int)Math.Ceiling((double)total / (double)input.PageSize);
            // PageNo and PageSize are echoed back unchanged from the input.
            pageResult.PageNo = input.PageNo;
            pageResult.PageSize = input.PageSize;
            return pageResult;

        }

        /// <summary>
        /// 错误日志分页
        /// </summary>
        [HttpPost("SystemExceptionLogPage")]
        public async Task<PageResult<SystemExceptionLog>> SystemExceptionLogPage(SystemExceptionLogInputDto input)
        {
            // Same flow as SystemRequestLogPage, over the SystemExceptionLog table with
            // SystemExceptionLogInputDto as the filter source.
            var fsql = _serviceProvider.GetRequiredService<IFreeSql>();
            ISelect<SystemExceptionLog> query = fsql.Select<SystemExceptionLog>();
            query = BuildDynamicQuery(query, input);
            long total = 0;
            // Counted before paging and ordered newest first, as in the request-log endpoint.
            var result = await query
                 .WhereIf(!string.IsNullOrEmpty(input.SearchBeginTime) && !string.IsNullOrEmpty(input.SearchEndTime),
                     a => a.CreateTime >= DateTime.Parse(input.SearchBeginTime) && a.CreateTime <= DateTime.Parse(input.SearchEndTime))
                 .Count(out total)
                 .Page(input.PageNo, input.PageSize)
                 .OrderByDescending(x => x.CreateTime)
                 .ToListAsync();

            var pageResult = new PageResult<SystemExceptionLog>();
            pageResult.Rows = result;
            pageResult.TotalRows = (int)total;
            // Same round-up page count as the request-log endpoint.
            pageResult.TotalPage = (int)Math.Ceiling((double)total / (double)input.PageSize);
            pageResult.PageNo = input.PageNo;
            pageResult.PageSize = input.PageSize;
            return pageResult;

        }

        /// <summary>
        /// 变更日志
        /// </summary>
        [HttpPost("SystemChangeLogPage")]
        public async Task<PageResult<SystemChangeLog>> SystemChangeLogPage(SystemChangeLogInputDto input)
        {
            // Same flow again, over SystemChangeLog with SystemChangeLogInputDto providing the
            // reflected filters.
            var fsql = _serviceProvider.GetRequiredService<IFreeSql>();
            ISelect<SystemChangeLog> query = fsql.Select<SystemChangeLog>();
            query = BuildDynamicQuery(query, input);
            long total = 0;
            // Counted before paging and ordered newest first, as in the request-log endpoint.
            var result = await query
                 .WhereIf(!string.IsNullOrEmpty(input.SearchBeginTime) && !string.IsNullOrEmpty(input.SearchEndTime),
                     a => a.CreateTime >= DateTime.Parse(input.SearchBeginTime) && a.CreateTime <= DateTime.Parse(input.SearchEndTime))
                 .Count(out total)
                 .Page(input.PageNo, input.PageSize)
                 .OrderByDescending(x => x.CreateTime)
                 .ToListAsync();

            var pageResult = new PageResult<SystemChangeLog>();
            pageResult.Rows = result;
            pageResult.TotalRows = (int)total;
            pageResult.TotalPage = (int)Math.Ceiling((double)total / (double)input.PageSize);
            pageResult.PageNo = input.PageNo;
            pageResult.PageSize = input.PageSize;
            return pageResult;

        }

        /// <summary>
        /// API日志分页
        /// </summary>
        [HttpPost("ApiLogPage")]
        public async Task<PageResult<ApiLog>> ApiLogPage(ApiLogWebInput input)
        {
            // Same flow over ApiLog, with ApiLogWebInput as the filter source.
            var fsql = _serviceProvider.GetRequiredService<IFreeSql>();
            ISelect<ApiLog> query = fsql.Select<ApiLog>();
            query = BuildDynamicQuery(query, input);
            long total = 0;
            var result = await query
                 .WhereIf(!string.IsNullOrEmpty(input.SearchBeginTime) && !string.IsNullOrEmpty(input.SearchEndTime),
                     a => a.CreateTime >= DateTime.Parse(input.SearchBeginTime) && a.CreateTime <= DateTime.Parse(input.SearchEndTime))
                 .Count(out total)
                 .Page(input.PageNo, input.PageSize)
                 .OrderByDescending(x => x.CreateTime)
                 .ToListAsync();

            // Builds the same PageResult fields as the other endpoints, using an object
            // initializer.
            var pageResult = new PageResult<ApiLog>
            {
                Rows = result,
                TotalRows = (int)total,
                TotalPage = (int)Math.Ceiling((double)total / (double)input.PageSize),
                PageNo = input.PageNo,
                PageSize = input.PageSize
            };
            return pageResult;
        }

        /// <summary>
        /// API日志分页
        /// </summary>
        [HttpPost("DataHubApiLogPage")]
        public async Task<PageResult<DataHubApiLog>> ApiLogPage(DataHubApiLogWebInput input)
        {
            // This overload shares the C# name ApiLogPage with the ApiLog endpoint; only its route
            // and input type tell them apart. It skips BuildDynamicQuery and names each filter
            // explicitly.
            var fsql = _serviceProvider.GetRequiredService<IFreeSql>();
            ISelect<DataHubApiLog> query = fsql.Select<DataHubApiLog>();
            long total = 0;
            // Each WhereIf adds its condition only when its input string is non-empty. OrderNum,
            // ProjectCode, InterfaceCode, FromSystem, ToSystem, RequestUrl and SuccessFlag need an
            // exact match, while PostData, RequestParam, Response and CleanResponse match any row
            // whose column contains the given text.
            var result = await query
                 .WhereIf(!string.IsNullOrEmpty(input.SearchBeginTime) && !string.IsNullOrEmpty(input.SearchEndTime),
                     a => a.CreateTime >= DateTime.Parse(input.SearchBeginTime) && a.CreateTime <= DateTime.Parse(input.SearchEndTime))
                     .WhereIf(!string.IsNullOrEmpty(input.OrderNum), a => a.OrderNum == input.OrderNum)
                     .WhereIf(!string.IsNullOrEmpty(input.PostData), a => a.PostData.Contains(input.PostData))
                     .WhereIf(!string.IsNullOrEmpty(input.ProjectCode), a => a.ProjectCode == input.ProjectCode)
                     .WhereIf(!string.IsNullOrEmpty(input.InterfaceCode), a => a.InterfaceCode == input.InterfaceCode)
                     .WhereIf(!string.IsNullOrEmpty(input.FromSystem), a => a.FromSystem == input.FromSystem)
                     .WhereIf(!string.IsNullOrEmpty(input.ToSystem), a => a.ToSystem == input.ToSystem)
                     .WhereIf(!string.IsNullOrEmpty(input.RequestUrl), a => a.RequestUrl == input.RequestUrl)
                     .WhereIf(!string.IsNullOrEmpty(input.RequestParam), a => a.RequestParam.Contains(input.RequestParam))
                     .WhereIf(!string.IsNullOrEmpty(input.Response), a => a.Response.Contains(input.Response))
                     .WhereIf(!string.IsNullOrEmpty(input.CleanResponse), a => a.CleanResponse.Contains(input.CleanResponse))
                     .WhereIf(!string.IsNullOrEmpty(input.SuccessFlag), a => a.SuccessFlag == input.SuccessFlag)
                 .Count(out total)
                 .Page(input.PageNo, input.PageSize)
                 .OrderByDescending(x => x.CreateTime)
                 .ToListAsync();

            // Page count is rounded up the same way as the other endpoints, e.g. 41 rows at
            // PageSize 10 gives 5 pages.
            var pageResult = new PageResult<DataHubApiLog>
            {
                Rows = result,
                TotalRows = (int)total,
                TotalPage = (int)Math.Ceiling((double)total / (double)input.PageSize),
                PageNo = input.PageNo,
                PageSize = input.PageSize
            };
            return pageResult;
        }
        
        
        
        /// <summary>
        /// SYS_EMAIL_LOG分页
        /// </summary>
        [HttpPost("EmailLogPage")]
        public async Task<PageResult<EmailLog>> EmailLogPage(EmailLogInputDto input)
        {
            // Same reflected-filter flow over EmailLog, using EmailLogInputDto.
            var fsql = _serviceProvider.GetRequiredService<IFreeSql>();
            ISelect<EmailLog> query = fsql.Select<EmailLog>();
            query = BuildDynamicQuery(query, input);
            long total = 0;
            // Counted before paging and ordered newest first, as in the other reflected-filter
            // endpoints.
            var result = await query
                 .WhereIf(!string.IsNullOrEmpty(input.SearchBeginTime) && !string.IsNullOrEmpty(input.SearchEndTime),
                     a => a.CreateTime >= DateTime.Parse(input.SearchBeginTime) && a.CreateTime <= DateTime.Parse(input.SearchEndTime))
                 .Count(out total)
                 .Page(input.PageNo, input.PageSize)
                 .OrderByDescending(x => x.CreateTime)
                 .ToListAsync();

            var pageResult = new PageResult<EmailLog>();
            pageResult.Rows = result;
            pageResult.TotalRows = (int)total;
            pageResult.TotalPage = (int)Math.Ceiling((double)total / (double)input.PageSize);
            pageResult.PageNo = input.PageNo;
            pageResult.PageSize = input.PageSize;
            return pageResult;
        }
    }

}
