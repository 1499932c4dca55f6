/*
 * Reads and writes product records through one injected repository. Products can be fetched by
 * tenant, id or code, and can be inserted, updated and soft deleted. Every read uses the
 * repository's detached query set, so callers get untracked entities they can edit without side
 * effects. Every write clears the change tracker and then saves at once, so each call is a
 * separate save. Deletes load the rows, set IsDeleted and write them back as updates, so the
 * records stay in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Furion.DatabaseAccessor;
using Microsoft.EntityFrameworkCore;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Util;

namespace Norlavo.SYS.Application.Service.Common.BasicService.Basic
{
    /// <summary>
    /// 产品服务
    /// </summary>
    public class SysProductService : ISysProductService, ITransient
    {
        private readonly IRepository<SysProduct> _sysProductRepository;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sysProductRepository"></param>
        public SysProductService(IRepository<SysProduct> sysProductRepository)
        {
            _sysProductRepository = sysProductRepository;
        }

        /// <summary>
        /// 获取产品清单
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public Task<List<SysProduct>> GetProductListAsync(long tenantId)
        {
            // Only rows whose TenantId matches are returned; an unknown tenant gives an empty
            // list, not null.
            return _sysProductRepository.DetachedEntities.Where(a => a.TenantId == tenantId).ToListAsync();
        }

        /// <summary>
        /// 获取产品
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<SysProduct> GetProductAsync(long id)
        {
            // Returns null when no row has this id, so callers must check the result before using
            // it.
            return _sysProductRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Id == id);
        }
        
        /// <summary>
        /// 获取产品清单
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public Task<List<SysProduct>> GetProductListByIdsAsync(List<long> ids)
        {
            // The ids become an IN query, so ids with no row are simply absent and the list can be
            // shorter than the input; a repeated id still yields its row once.
            return _sysProductRepository.DetachedEntities.Where(a => ids.Contains(a.Id)).ToListAsync();
        }
        
        /// <summary>
        /// 通过编码获取产品
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public Task<SysProduct> GetProductByCodeAsync(string code)
        {
            // If several products share a code, whichever row the database returns first wins
            // because no ordering is applied; null when none match.
            return _sysProductRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Code == code);
        }

        /// <summary>
        /// 通过编码获取产品清单
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        public Task<List<SysProduct>> GetProductListByCodesAsync(List<string> codes)
        {
            return _sysProductRepository.DetachedEntities.Where(a => codes.Contains(a.Code)).ToListAsync();
        }

        /// <summary>
        /// 添加产品
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public async Task AddProductAsync(SysProduct product)
        {
            // Clearing the tracker first stops a clash with an instance of the same key already
            // tracked by this context; the insert is saved immediately.
            await _sysProductRepository.ChangeTrackerClear().InsertNowAsync(product);
        }
        
        /// <summary>
        /// 添加产品清单
        /// </summary>
        /// <param name="products"></param>
        /// <returns></returns>
        public async Task AddProductListAsync(List<SysProduct> products)
        {
            await _sysProductRepository.ChangeTrackerClear().InsertNowAsync(products);
        }

        /// <summary>
        /// 修改产品
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public async Task UpdateProductAsync(SysProduct product)
        {
            // The whole entity is marked modified, so every property of the passed object
            // overwrites the stored row; pass a fully populated entity, not one holding only the
            // changed fields.
            await _sysProductRepository.ChangeTrackerClear().UpdateNowAsync(product);
        }
        
        /// <summary>
        /// 修改产品清单
        /// </summary>
        /// <param name="products"></param>
        /// <returns></returns>
        public async Task UpdateProductListAsync(List<SysProduct> products)
        {
            await _sysProductRepository.ChangeTrackerClear().UpdateNowAsync(products);
        }

        /// <summary>
        /// 删除产品
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task DeleteProductAsync(long id)
        {
            var product = await _sysProductRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Id == id);
            // An unknown id ends quietly with no error and no write.
            if (product == null) return;
            // This is a soft delete: the row stays and only the flag changes.
            product.IsDeleted = true;
            await _sysProductRepository.ChangeTrackerClear().UpdateNowAsync(product);
        }
        
        /// <summary>
        /// 删除产品清单
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task DeleteProductListAsync(List<long> ids)
        {
            // For ids [1, 2, 3] where only 1 and 3 exist, two rows load and both are flagged, and
            // id 2 is skipped without error.
            var products = await _sysProductRepository.DetachedEntities.Where(a => ids.Contains(a.Id)).ToListAsync();
            products.ForEach(a => a.IsDeleted = true);
            await _sysProductRepository.ChangeTrackerClear().UpdateNowAsync(products);
        }
    }
}
