/*
 * Reads and writes product category records in the same way as the customer service. Reads are
 * untracked, and inserts and updates clear the change tracker before saving immediately. Deletes
 * are soft: matching rows are fetched, IsDeleted is set to true, and they are saved back through
 * an update, so nothing is physically removed.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Util;

namespace Norlavo.SYS.Application.Service.Common.BasicService.Basic
{
    /// <summary>
    /// 商品类目表服务接口实现
    /// </summary>
    public class SysProductCategoryService : ISysProductCategoryService, ITransient
    {
        private readonly IRepository<SysProductCategory> _sysProductCategoryRepository;

        public SysProductCategoryService(IRepository<SysProductCategory> sysProductCategoryRepository)
        {
            _sysProductCategoryRepository = sysProductCategoryRepository;
        }

        public async Task<SysProductCategory> GetProductCategoryListAsync(long id)
        {
            // Returns a single category, or null when the id does not exist, even though it shares
            // its name with the list overload below.
            var productCategory = await _sysProductCategoryRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Id == id);
            return productCategory;
        }

        public async Task<List<SysProductCategory>> GetProductCategoryListAsync(List<long> ids)
        {
            // The id list becomes an IN filter. Missing ids are left out of the result rather than
            // reported.
            var productCategories = await _sysProductCategoryRepository.DetachedEntities.Where(a => ids.Contains(a.Id)).ToListAsync();
            return productCategories;
        }

        public async Task AddProductCategoryAsync(SysProductCategory productCategory)
        {
            // The tracker is cleared so that an entity with the same key left in the context
            // cannot conflict with the insert, which is then saved at once.
            await _sysProductCategoryRepository.ChangeTrackerClear().InsertNowAsync(productCategory);
        }

        public async Task AddProductCategoryListAsync(List<SysProductCategory> productCategory)
        {
            await _sysProductCategoryRepository.ChangeTrackerClear().InsertNowAsync(productCategory);
        }

        public async Task UpdateProductCategoryAsync(SysProductCategory productCategory)
        {
            // The passed entity is written back as it is, including any fields the caller did not
            // fill.
            await _sysProductCategoryRepository.ChangeTrackerClear().UpdateNowAsync(productCategory);
        }

        public async Task UpdateProductCategoryListAsync(List<SysProductCategory> productCategory)
        {
            await _sysProductCategoryRepository.ChangeTrackerClear().UpdateNowAsync(productCategory);
        }

        public async Task DeleteProductCategoryAsync(long id)
        {
            var productCategory = await _sysProductCategoryRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Id == id);
            // A nonexistent id returns quietly without raising an error.
            if (productCategory == null) return;
            productCategory.IsDeleted = true;
            // The entity was loaded untracked, so the cleared tracker is needed before it is
            // attached by the update.
            await _sysProductCategoryRepository.ChangeTrackerClear().UpdateNowAsync(productCategory);
        }

        public async Task DeleteProductCategoryListAsync(List<long> ids)
        {
            // Only categories that exist are flagged. An empty or fully unknown id list ends in an
            // update of an empty list.
            var productCategory = await _sysProductCategoryRepository.DetachedEntities.Where(a => ids.Contains(a.Id)).ToListAsync();
            foreach (var item in productCategory)
            {
                item.IsDeleted = true;
            }
            await _sysProductCategoryRepository.ChangeTrackerClear().UpdateNowAsync(productCategory);
        }


    }
}
