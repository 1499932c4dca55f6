namespace Norlavo.SYS.Application;

/// <summary>
/// 机构服务
/// </summary>
public interface ISysOrgService
{
    Task<List<long>> GetAllDataScopeIdList();
}
