using System.Threading.Tasks;

namespace Norlavo.SYS.Application.Service.Basic;

/// <summary>
/// 包装规则服务接口
/// </summary>
public interface ISysCaseRuleService
{
    /// <summary>
    /// 根据数量转换为包装详情
    /// </summary>
    /// <param name="mainRuleId">主规则ID</param>
    /// <param name="quantity">需要转换的总数量</param>
    /// <returns>包装详情列表</returns>
    Task<List<SysCaseRuleDetailDto>> ConvertQuantityAsync(long mainRuleId, decimal quantity);

    /// <summary>
    /// 批量转换数量为包装详情
    /// </summary>
    /// <param name="conversions">转换请求列表</param>
    /// <returns>包装详情列表</returns>
    Task<List<SysCaseRuleDetailDto>> ConvertQuantitiesAsync(IEnumerable<(long MainRuleId, decimal Quantity)> conversions);
}
