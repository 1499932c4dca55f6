using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.Common.BasicService.Basic;

/// <summary>
/// 产品表相关服务接口
/// </summary>
public interface ISysProductService
{
    /// <summary>
    /// 通过租户ID获取产品列表
    /// </summary>
    /// <param name="tenantId"></param>
    /// <returns></returns>
    Task<List<SysProduct>> GetProductListAsync(long tenantId);

    /// <summary>
    /// 通过产品id获取产品对象
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    Task<SysProduct> GetProductAsync(long id);

    /// <summary>
    /// 通过产品id获取产品对象列表
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    Task<List<SysProduct>> GetProductListByIdsAsync(List<long> ids);

    /// <summary>
    /// 通过产品编码获取产品对象
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    Task<SysProduct> GetProductByCodeAsync(string code);

    /// <summary>
    /// 通过产品编码获取产品对象列表
    /// </summary>
    /// <param name="codes"></param>
    /// <returns></returns>
    Task<List<SysProduct>> GetProductListByCodesAsync(List<string> codes);

    /// <summary>
    /// 通过产品对象添加一个产品
    /// </summary>
    /// <param name="product"></param>
    /// <returns></returns>
    Task AddProductAsync(SysProduct product);

    /// <summary>
    /// 通过产品对象列表添加多个产品
    /// </summary>
    /// <param name="products"></param>
    /// <returns></returns>
    Task AddProductListAsync(List<SysProduct> products);

    /// <summary>
    /// 通过产品对象更新一个产品
    /// </summary>
    /// <param name="product"></param>
    /// <returns></returns>
    Task UpdateProductAsync(SysProduct product);

    /// <summary>
    /// 通过产品对象列表更新多个产品
    /// </summary>
    /// <param name="products"></param>
    /// <returns></returns>
    Task UpdateProductListAsync(List<SysProduct> products);

    /// <summary>
    /// 通过产品id删除一个产品（伪删除）
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    Task DeleteProductAsync(long id);

    /// <summary>
    /// 通过产品id列表删除多个产品（伪删除）
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    Task DeleteProductListAsync(List<long> ids);
}
