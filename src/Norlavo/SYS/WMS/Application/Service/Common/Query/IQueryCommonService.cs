using Furion.DatabaseAccessor;
using Norlavo.SYS.Application.Service.Common.Query;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.WMS.Application.Service.Common.Query
{
    /// <summary>
    /// 通用查询相关接口
    /// </summary>
    public interface IQueryCommonService
    {
        /// <summary>
        /// 普通查询
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="queryParams"></param>
        /// <param name="jsonQueryParams"></param>
        /// <param name="joinQueryParams"></param>      
        /// <param name="selectParams"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        Task<PageResult<T>> QueryAsync<T>
        (
            string tableName,
            List<QueryParam> queryParams,
            List<JsonQueryParam> jsonQueryParams,
            List<JoinQueryParam> joinQueryParams = null,
            List<FieldSelectParam> selectParams = null,
            int pageIndex = 1,
            int pageSize = 10
        );

        /// <summary>
        /// 高级搜索
        /// </summary>
        /// <param name="input"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        Task<PageResult> QueryAsync(SassPageInput input, ISqlRepository db = null);
    }
}
