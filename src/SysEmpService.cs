/*
 * Keeps a user's employee row and position links. AddOrUpdate writes both, GetEmpInfo and
 * GetEmpOrgId read them without tracking, and DeleteEmpInfoByUserId removes them. OrgId is held as
 * a string and is parsed where a number is needed.
 */
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application;

/// <summary>
/// 员工服务：员工（Id 即用户Id）的机构与职位
/// </summary>
public class SysEmpService : ISysEmpService, ITransient
{
    private readonly IRepository<SysEmp> _sysEmpRep;
    private readonly IRepository<SysEmpPos> _sysEmpPosRep;
    private readonly IRepository<SysOrg> _sysOrgRep;

    public SysEmpService(IRepository<SysEmp> sysEmpRep, IRepository<SysEmpPos> sysEmpPosRep, IRepository<SysOrg> sysOrgRep)
    {
        _sysEmpRep = sysEmpRep;
        _sysEmpPosRep = sysEmpPosRep;
        _sysOrgRep = sysOrgRep;
    }

    /// <summary>
    /// 新增或更新员工：机构名称为空时按机构Id 取；职位换成 PosIdList
    /// </summary>
    public async Task AddOrUpdate(EmpInput input)
    {
        // Throws on a null or non-numeric Id.
        var id = long.Parse(input.Id);
        var orgName = input.OrgName;
        // The name is looked up only when none was given and OrgId parses; a missing org leaves it
        // null.
        if (string.IsNullOrEmpty(orgName) && long.TryParse(input.OrgId, out var orgId))
            orgName = (await _sysOrgRep.DetachedEntities.FirstOrDefaultAsync(o => o.Id == orgId))?.Name;
        var emp = await _sysEmpRep.FirstOrDefaultAsync(e => e.Id == id);
        if (emp == null)
            await _sysEmpRep.InsertAsync(new SysEmp { Id = id, OrgId = input.OrgId, OrgName = orgName });
        else
        {
            // The update only sets properties on the loaded entity, so it relies on that entity
            // being tracked and saved later with the context.
            emp.OrgId = input.OrgId;
            emp.OrgName = orgName;
        }
        // Positions are replaced, not merged: all old links are deleted first, then non-positive
        // and repeated ids are dropped, so [3, 0, 3, 5] gives links to 3 and 5.
        await _sysEmpPosRep.DeleteAsync(await _sysEmpPosRep.Where(p => p.SysEmpId == id).ToListAsync());
        await _sysEmpPosRep.InsertAsync((input.PosIdList ?? new List<long>()).Where(p => p > 0).Distinct()
            .Select(p => new SysEmpPos { SysEmpId = id, SysPosId = p }));
    }

    public async Task DeleteEmpInfoByUserId(long userId)
    {
        await _sysEmpPosRep.DeleteAsync(await _sysEmpPosRep.Where(p => p.SysEmpId == userId).ToListAsync());
        var emp = await _sysEmpRep.FirstOrDefaultAsync(e => e.Id == userId);
        if (emp != null) await _sysEmpRep.DeleteAsync(emp);
    }

    public async Task<EmpOutput> GetEmpInfo(long userId)
    {
        var emp = await _sysEmpRep.DetachedEntities.FirstOrDefaultAsync(e => e.Id == userId);
        if (emp == null) return null;
        var output = emp.Adapt<EmpOutput>();
        output.PosIdList = await _sysEmpPosRep.DetachedEntities.Where(p => p.SysEmpId == userId).Select(p => p.SysPosId).ToListAsync();
        return output;
    }

    /// <summary>员工的机构Id，没有时为 0</summary>
    public async Task<long> GetEmpOrgId(long userId)
    {
        var emp = await _sysEmpRep.DetachedEntities.FirstOrDefaultAsync(e => e.Id == userId);
        // A missing employee, a null OrgId or text that is not a number all give 0; "12" gives 12.
        return long.TryParse(emp?.OrgId, out var orgId) ? orgId : 0;
    }
}
