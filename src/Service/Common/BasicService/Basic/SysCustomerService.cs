/*
 * Reads and writes customer records through one repository. Reads use untracked queries, and each
 * write first clears the change tracker and then saves at once through an insert or update call.
 * Deletion is soft: records are loaded, their IsDeleted flag is set, and the untracked entities
 * are written back as an update, so the rows stay in the table.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Util;
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application.Service.Common.BasicService.Basic
{

    /// <summary>
    /// 客户基本信息表服务接口实现
    /// </summary>
    public class SysCustomerService : ISysCustomerService, ITransient
    {
        private readonly IRepository<SysCustomer> _sysCustomerRepository;

        public SysCustomerService(IRepository<SysCustomer> sysCustomerRepository)
        {
            _sysCustomerRepository = sysCustomerRepository;
        }

        public async Task<SysCustomer> GetCustomerAsync(long id)
        {
            // The read is untracked. It returns null when no row has this id, so callers must
            // check the result.
            var customer = await _sysCustomerRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Id == id);
            return customer;
        }

        public async Task<List<SysCustomer>> GetCustomerListByIdsAsync(List<long> ids)
        {
            // Contains on the list becomes an IN filter. Ids with no matching row are simply
            // absent, so the result can be shorter than the input, and an empty list gives an
            // empty result.
            var customers = await _sysCustomerRepository.DetachedEntities.Where(a => ids.Contains(a.Id)).ToListAsync();
            return customers;
        }

        public async Task<SysCustomer> GetCustomerByCodeAsync(string code)
        {
            // No ordering is applied, so if several rows share a code, which one is returned is
            // not fixed. If none match, the result is null.
            var customer = await _sysCustomerRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Code == code);
            return customer;
        }

        public async Task<List<SysCustomer>> GetCustomerListByCodesAsync(List<string> codes)
        {
            var customers = await _sysCustomerRepository.DetachedEntities.Where(a => codes.Contains(a.Code)).ToListAsync();
            return customers;
        }

        public async Task AddCustomerAsync(SysCustomer customer)
        {
            // Clearing the tracker first keeps an entity with the same key that is already tracked
            // in the shared context from clashing with this insert, which is saved immediately.
            await _sysCustomerRepository.ChangeTrackerClear().InsertNowAsync(customer);
        }

        public async Task AddCustomerListAsync(List<SysCustomer> customers)
        {
            await _sysCustomerRepository.ChangeTrackerClear().InsertNowAsync(customers);
        }

        public async Task UpdateCustomerAsync(SysCustomer customer)
        {
            // The passed object is written as it stands, so fields left unset on it are written
            // too.
            await _sysCustomerRepository.ChangeTrackerClear().UpdateNowAsync(customer);
        }

        public async Task UpdateCustomerListAsync(List<SysCustomer> customers)
        {
            await _sysCustomerRepository.ChangeTrackerClear().UpdateNowAsync(customers);
        }

        public async Task DeleteCustomerAsync(long id)
        {
            var customer = await _sysCustomerRepository.DetachedEntities.FirstOrDefaultAsync(a => a.Id == id);
            // An unknown id is a silent no-op, not an error.
            if (customer == null) return;
            customer.IsDeleted = true;
            // The entity came from an untracked query, so it is attached through this update after
            // the tracker is cleared.
            await _sysCustomerRepository.ChangeTrackerClear().UpdateNowAsync(customer);
        }

        public async Task DeleteCustomerListAsync(List<long> ids)
        {
            // Only ids that exist are flagged. Unknown ids are skipped without error.
            var customers = await _sysCustomerRepository.DetachedEntities.Where(a => ids.Contains(a.Id)).ToListAsync();
            foreach (var customer in customers)
                customer.IsDeleted = true;
            await _sysCustomerRepository.ChangeTrackerClear().UpdateNowAsync(customers);
        }


    }
}
