using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.System.SysCodeRule;

/// <summary>
/// 编码规则相关服务
/// </summary>
public interface ISysCodeRuleMainService
{
    /// <summary>
    /// 获取实体编码（通过编码规则生成）
    /// </summary>
    /// <returns></returns>
    Task<string> GenerateCodeAsync(string ruleCode, string serialName = null);

    /// <summary>
    /// 生成多个编码
    /// </summary>
    /// <param name="ruleCode"></param>
    /// <param name="count"></param>
    /// <param name="serialName"></param>
    /// <returns></returns>
    Task<List<string>> GenerateCodesAsync(string ruleCode, int count, string serialName = null);
}
