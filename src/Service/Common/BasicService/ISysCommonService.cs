namespace Norlavo.SYS.Application.Service.Common.BasicService;

/// <summary>
/// 核心库服务（数据库与表信息）
/// </summary>
public interface ISysCommonService
{
}
