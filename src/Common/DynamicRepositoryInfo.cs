/*
 * Looks up a tenant's database connection string. TenantConnection parses the tenant id, queries
 * SysTenant through the multi-tenant database context, and returns the Connection of the first
 * matching row.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using Norlavo.SYS.Core;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Application.Common
{
    /// <summary>
    /// 动态获取用户连接对象
    /// </summary>
    public class DynamicRepositoryInfo : IDynamicRepositoryInfo, ITransient
    {
        public DynamicRepositoryInfo()
        {
        }

        /// <summary>
        /// 获取动态库连接
        /// </summary>
        /// <returns></returns>
        public async Task<string> TenantConnection(string currTenantId)
        {
            // currTenantId must parse as a long, or long.Parse throws before any query runs.
            var tenantInfo = Db.GetDbRepository<MultiTenantDbContextLocator>().Change<SysTenant>().Where(p => p.Id == long.Parse(currTenantId)).FirstOrDefault();
            return tenantInfo.Connection;
        }
    }
}
