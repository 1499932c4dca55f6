using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.Common.BasicService.Basic;

/// <summary>
/// 产品类别相关服务接口
/// </summary>
public interface ISysProductCategoryService
{
    /// <summary>
    /// 通过产品类别id获取产品类别对象
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    Task<SysProductCategory> GetProductCategoryListAsync(long id);

    /// <summary>
    /// 通过产品类别id获取产品类别对象列表
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    Task<List<SysProductCategory>> GetProductCategoryListAsync(List<long> ids);

    /// <summary>
    /// 添加一个产品类别对象
    /// </summary>
    /// <param name="productCategory"></param>
    /// <returns></returns>
    Task AddProductCategoryAsync(SysProductCategory productCategory);

    /// <summary>
    /// 添加多个产品类别对象列表
    /// </summary>
    /// <param name="productCategory"></param>
    /// <returns></returns>
    Task AddProductCategoryListAsync(List<SysProductCategory> productCategory);

    /// <summary>
    /// 更新一个产品类别对象
    /// </summary>
    /// <param name="productCategory"></param>
    /// <returns></returns>
    Task UpdateProductCategoryAsync(SysProductCategory productCategory);

    /// <summary>
    /// 更新多个产品类别对象列表
    /// </summary>
    /// <param name="productCategory"></param>
    /// <returns></returns>
    Task UpdateProductCategoryListAsync(List<SysProductCategory> productCategory);

    /// <summary>
    /// 根据产品类别Id删除单个产品类别对象
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    Task DeleteProductCategoryAsync(long id);

    /// <summary>
    /// 根据产品类别Id删除多个产品类别对象列表
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    Task DeleteProductCategoryListAsync(List<long> ids);
}
