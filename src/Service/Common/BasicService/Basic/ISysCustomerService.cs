using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.Common.BasicService.Basic;

/// <summary>
/// 客户表相关服务接口
/// </summary>
public interface ISysCustomerService
{
    /// <summary>
    /// 通过客户id获取客户信息对象
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    Task<SysCustomer> GetCustomerAsync(long id);

    /// <summary>
    /// 通过客户id获取客户信息对象列表
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    Task<List<SysCustomer>> GetCustomerListByIdsAsync(List<long> ids);

    /// <summary>
    /// 通过客户编码获取客户信息对象
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    Task<SysCustomer> GetCustomerByCodeAsync(string code);

    /// <summary>
    /// 通过客户编码获取客户信息对象列表
    /// </summary>
    /// <param name="codes"></param>
    /// <returns></returns>
    Task<List<SysCustomer>> GetCustomerListByCodesAsync(List<string> codes);

    /// <summary>
    /// 通过客户信息对象添加一条客户信息
    /// </summary>
    /// <param name="customer"></param>
    /// <returns></returns>
    Task AddCustomerAsync(SysCustomer customer);

    /// <summary>
    /// 通过客户信息对象列表添加多条客户信息
    /// </summary>
    /// <param name="customers"></param>
    /// <returns></returns>
    Task AddCustomerListAsync(List<SysCustomer> customers);

    /// <summary>
    /// 通过客户信息对象更新一条客户信息
    /// </summary>
    /// <param name="customer"></param>
    /// <returns></returns>
    Task UpdateCustomerAsync(SysCustomer customer);

    /// <summary>
    /// 通过客户信息对象列表更新多条客户信息
    /// </summary>
    /// <param name="customers"></param>
    /// <returns></returns>
    Task UpdateCustomerListAsync(List<SysCustomer> customers);

    /// <summary>
    /// 通过客户信息id删除一条客户信息（伪删除）
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    Task DeleteCustomerAsync(long id);

    /// <summary>
    /// 通过客户信息id列表删除多条客户信息（伪删除）
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    Task DeleteCustomerListAsync(List<long> ids);
}
