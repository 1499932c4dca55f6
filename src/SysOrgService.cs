/*
 * Lists organization Ids through an untracked query; the context's query filters decide which rows
 * are included.
 */
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application;

/// <summary>
/// 机构服务
/// </summary>
public class SysOrgService : ISysOrgService, ITransient
{
    private readonly IRepository<SysOrg> _sysOrgRep;

    public SysOrgService(IRepository<SysOrg> sysOrgRep)
    {
        _sysOrgRep = sysOrgRep;
    }

    /// <summary>当前租户的全部机构Id（超级管理员的数据范围）</summary>
    public Task<List<long>> GetAllDataScopeIdList() => _sysOrgRep.DetachedEntities.Select(o => o.Id).ToListAsync();
}
