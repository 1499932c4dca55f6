using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.Common.BasicService.Basic;

/// <summary>
/// 供应商相关服务接口
/// </summary>
public interface ISysSupplierService
{
    /// <summary>
    /// 通过供应商 id 获取供应商对象
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    Task<SysSupplier> GetSupplierAsync(long id);

    /// <summary>
    /// 通过供应商 id 列表获取供应商列表
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    Task<List<SysSupplier>> GetSuppliersAsync(List<long> ids);

    /// <summary>
    /// 通过供应商编码获取供应商对象
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    Task<SysSupplier> GetSupplierByCodeAsync(string code);

    /// <summary>
    /// 通过供应商编码列表获取供应商列表
    /// </summary>
    /// <param name="codes"></param>
    /// <returns></returns>
    Task<List<SysSupplier>> GetSuppliersByCodesAsync(List<string> codes);

    /// <summary>
    /// 添加一个供应商
    /// </summary>
    /// <param name="supplier"></param>
    /// <returns></returns>
    Task AddSupplierAsync(SysSupplier supplier);

    /// <summary>
    /// 添加多个供应商列表
    /// </summary>
    /// <param name="suppliers"></param>
    /// <returns></returns>
    Task AddSuppliersAsync(List<SysSupplier> suppliers);

    /// <summary>
    /// 更新一个供应商
    /// </summary>
    /// <param name="supplier"></param>
    /// <returns></returns>
    Task UpdateSupplierAsync(SysSupplier supplier);

    /// <summary>
    /// 更新供应商列表
    /// </summary>
    /// <param name="suppliers"></param>
    /// <returns></returns>
    Task UpdateSuppliersAsync(List<SysSupplier> suppliers);

    /// <summary>
    /// 根据 ID 进行伪删除单个供应商
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    Task DeleteSupplierAsync(long id);

    /// <summary>
    /// 根据 ID 进行伪删除供应商列表
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    Task DeleteSuppliersAsync(List<long> ids);
}
