/*
 * Handles supplier records with the same pattern as the product service: untracked reads by id or
 * code, immediate inserts and updates, and soft deletes. Every query reads from the detached set,
 * so returned suppliers are not tied to the context. Each write first clears the tracker so the
 * passed objects can be attached without key conflicts, then saves in the same call. Deleting
 * fetches the matching rows, flags them and saves them back.
 */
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
    /// 供应商服务
    /// </summary>
    public class SysSupplierService : ISysSupplierService, ITransient
    {
        private readonly IRepository<SysSupplier> _sysSupplierRepository;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="sysSupplierRepository"></param>
        public SysSupplierService(IRepository<SysSupplier> sysSupplierRepository)
        {
            _sysSupplierRepository = sysSupplierRepository;
        }

        /// <summary>
        /// 通过id获取供应商
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<SysSupplier> GetSupplierAsync(long id)
        {
            // Returns null when the id has no row.
            return await _sysSupplierRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Id == id);
        }

        /// <summary>
        /// 通过ids获取供应商
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<List<SysSupplier>> GetSuppliersAsync(List<long> ids)
        {
            // Missing ids are dropped silently, so compare counts if every id must exist.
            return await _sysSupplierRepository.DetachedEntities.Where(a => ids.Contains(a.Id)).ToListAsync();
        }

        /// <summary>
        /// 通过code获取供应商
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public async Task<SysSupplier> GetSupplierByCodeAsync(string code)
        {
            // If codes are duplicated, the first row found is returned, with no guaranteed order.
            return await _sysSupplierRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Code == code);
        }

        /// <summary>
        /// 通过codes获取供应商
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        public async Task<List<SysSupplier>> GetSuppliersByCodesAsync(List<string> codes)
        {
            // Codes that match nothing add nothing, and one code shared by two suppliers returns
            // both rows.
            return await _sysSupplierRepository.DetachedEntities.Where(a => codes.Contains(a.Code)).ToListAsync();
        }

        /// <summary>
        /// 添加供应商
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        public async Task AddSupplierAsync(SysSupplier supplier)
        {
            // The tracker is cleared so an already tracked supplier with the same key cannot block
            // the insert, which is saved immediately.
            await _sysSupplierRepository.ChangeTrackerClear().InsertNowAsync(supplier);
        }

        /// <summary>
        /// 添加供应商集合
        /// </summary>
        /// <param name="suppliers"></param>
        /// <returns></returns>
        public async Task AddSuppliersAsync(List<SysSupplier> suppliers)
        {
            await _sysSupplierRepository.ChangeTrackerClear().InsertNowAsync(suppliers);
        }

        /// <summary>
        /// 修改供应商
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        public async Task UpdateSupplierAsync(SysSupplier supplier)
        {
            // Every column is written from the passed object, so any property left at its default
            // replaces the stored value.
            await _sysSupplierRepository.ChangeTrackerClear().UpdateNowAsync(supplier);
        }

        /// <summary>
        /// 修改供应商集合
        /// </summary>
        /// <param name="suppliers"></param>
        /// <returns></returns>
        public async Task UpdateSuppliersAsync(List<SysSupplier> suppliers)
        {
            await _sysSupplierRepository.ChangeTrackerClear().UpdateNowAsync(suppliers);
        }

        /// <summary>
        /// 删除供应商
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task DeleteSupplierAsync(long id)
        {
            var supplier = await _sysSupplierRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Id == id);
            // A missing supplier is not an error; the method just returns.
            if (supplier == null) return;
            // Soft delete: the flag is set on the detached copy and saved back as an update.
            supplier.IsDeleted = true;
            await _sysSupplierRepository.ChangeTrackerClear().UpdateNowAsync(supplier);
        }

        /// <summary>
        /// 删除供应商集合
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task DeleteSuppliersAsync(List<long> ids)
        {
            // Only suppliers that exist are loaded, so for ids [5, 6] with only 5 present, one row
            // is flagged and saved.
            var suppliers = await _sysSupplierRepository.DetachedEntities.Where(a => ids.Contains(a.Id)).ToListAsync();
            foreach (var supplier in suppliers)
            {
                supplier.IsDeleted = true;
            }
            
            // All flagged suppliers are saved in a single update call.
            await _sysSupplierRepository.ChangeTrackerClear().UpdateNowAsync(suppliers);
        }
    }
}
