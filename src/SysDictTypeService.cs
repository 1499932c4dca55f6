/*
 * Returns the dictionary values of every type with the given code, sorted by Sort.
 */
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application;

/// <summary>
/// 字典类型服务
/// </summary>
public class SysDictTypeService : ISysDictTypeService, ITransient
{
    private readonly IRepository<SysDictType> _sysDictTypeRep;
    private readonly IRepository<SysDictData> _sysDictDataRep;

    public SysDictTypeService(IRepository<SysDictType> sysDictTypeRep, IRepository<SysDictData> sysDictDataRep)
    {
        _sysDictTypeRep = sysDictTypeRep;
        _sysDictDataRep = sysDictDataRep;
    }

    public Task<List<SysDictData>> GetSysDicDataLists(string code)
    {
        // typeIds stays an unexecuted query, so it becomes a subquery of the next statement and
        // both run in one round trip; an unknown code gives an empty list.
        var typeIds = _sysDictTypeRep.DetachedEntities.Where(t => t.Code == code).Select(t => t.Id);
        return _sysDictDataRep.DetachedEntities.Where(d => typeIds.Contains(d.TypeId)).OrderBy(d => d.Sort).ToListAsync();
    }
}
