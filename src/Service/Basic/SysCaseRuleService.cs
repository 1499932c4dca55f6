/*
 * Converts a quantity given against a case rule into one quantity per detail row of that rule, as
 * ConversionFactor times quantity. Both methods read untracked entities from the master database,
 * project details to SysCaseRuleDetailDto with Mapster, and set Num only on those DTOs, writing
 * nothing back.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Mapster;
using Microsoft.EntityFrameworkCore;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.Basic
{
    /// <summary>
    /// 箱规设置服务
    /// </summary>
    public class SysCaseRuleService :  ISysCaseRuleService , ITransient
    {
        private readonly Furion.DatabaseAccessor.IRepository<SysCaseRuleDetail, MasterDbContextLocator> _wysCaseRuleDetailRep;

        private readonly Furion.DatabaseAccessor.IRepository<SysCaseRule, MasterDbContextLocator> _wysCaseRuleRep;

        public SysCaseRuleService(IRepository<SysCaseRuleDetail, MasterDbContextLocator> wysCaseRuleDetailRep, IRepository<SysCaseRule, MasterDbContextLocator> wysCaseRuleRep)
        {
            _wysCaseRuleDetailRep = wysCaseRuleDetailRep;
            _wysCaseRuleRep = wysCaseRuleRep;
        }

        /// <summary>
        /// 根据箱规和数量数量进行转换。
        /// </summary>
        /// <param name="mainRuleId"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public async Task<List<SysCaseRuleDetailDto>?> ConvertQuantityAsync(long mainRuleId, decimal quantity)
        {
            // The main rule is read only to confirm it exists, and a missing rule yields null
            // rather than an empty list.
            var mainRule = await _wysCaseRuleRep.DetachedEntities.FirstOrDefaultAsync(m => m.Id == mainRuleId);

            if (mainRule == null)
            {
                return null;
            }

            // 获取包装明细子表
            var detailDtos = await _wysCaseRuleDetailRep.DetachedEntities.Where(a => a.SysCaseRuleId == mainRuleId).ProjectToType<SysCaseRuleDetailDto>().ToListAsync();

            // A rule with no detail rows also yields null, so callers see it the same way as an
            // unknown rule id.
            if (!detailDtos.Any())
            { 
                return null;
            }

            detailDtos.ForEach(a =>
            {
                // Example: a detail with ConversionFactor 12 and quantity 3 gets Num 36.
                a.Num = a.ConversionFactor * quantity;
            });

            return detailDtos;
        }
        
        /// <summary>
        /// 根据箱规和数量数量进行批量转换。
        /// </summary>
        /// <param name="conversions">转换参数集合，格式为 (箱规Id, 转换数量)</param>
        /// <returns></returns>
        public async Task<List<SysCaseRuleDetailDto>?> ConvertQuantitiesAsync(IEnumerable<(long MainRuleId, decimal Quantity)> conversions)
        {
            // 获取所有的箱规ID
            var mainRuleIds = conversions.Select(a => a.MainRuleId).Distinct().ToList();

            // 一次性获取所有箱规明细数据
            var caseRuleDetailDtos = await _wysCaseRuleDetailRep.DetachedEntities
                .Where(a => mainRuleIds.Contains(a.SysCaseRuleId))
                .ProjectToType<SysCaseRuleDetailDto>()
                .ToListAsync();

            // 处理每个转换请求
            foreach (var conversion in conversions)
            {
                // Details for one rule id are the same DTO objects across iterations, so if an id
                // appears twice, the later quantity overwrites Num.
                var details = caseRuleDetailDtos.Where(a => a.SysCaseRuleId == conversion.MainRuleId).ToList();
                
                // 批量计算数量
                details.ForEach(a =>
                {
                    a.Num = a.ConversionFactor * conversion.Quantity;
                });
            }
            
            // One flat list holds all details for all requested ids, and an empty conversions
            // input gives an empty list; unlike the single form, main rules are not checked.
            return caseRuleDetailDtos;
        }
    }
}
