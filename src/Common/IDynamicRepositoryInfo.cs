/*
 * Declares an async lookup of a tenant's connection string by tenant id; ITransient marks it for
 * transient registration.
 */
using Furion.DependencyInjection;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Common;

public interface IDynamicRepositoryInfo : ITransient
{

    /// <summary>
    /// 获取租户连接字符串
    /// </summary>
    /// <param name="currTenantId"></param>
    /// <returns></returns>
    Task<string> TenantConnection(string currTenantId);
}
