/*
 * Exposes HTTP POST endpoints that page, list, fetch, add, edit and delete rows linking a role id
 * to a storage id, all through one injected repository. Page and List filter on the role and
 * storage ids only when those are supplied. AddOpStoreList replaces a role's whole set of storage
 * links in a single call. Entities are mapped to and from input and output types with Mapster's
 * Adapt and ProjectToType.
 */
using Furion.DatabaseAccessor;
using Furion.DatabaseAccessor;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Norlavo.SYS.Core;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Norlavo.SYS.Core;
using Microsoft.EntityFrameworkCore;
using Mapster;
using System.Collections.Generic;
using System.Dynamic;
using System.Dynamic;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Application;

/// <summary>
/// 角色数据权限服务
/// </summary>
[ApiDescriptionSettings("自己的业务", Name = "SysRoleDataStorage", Order = 100)]
[Route("api/[Controller]")]
public class SysRoleDataStorageService : ISysRoleDataStorageService, IDynamicApiController, ITransient
{
    /// <summary>
    /// Repository over the master database context, shared by every endpoint of this transient
    /// service.
    /// </summary>
    private readonly IRepository<SysRoleDataStorage, MasterDbContextLocator> _sysRoleDataStorageRep;

    public SysRoleDataStorageService(IRepository<SysRoleDataStorage, MasterDbContextLocator> sysRoleDataStorageRep)
    {
        _sysRoleDataStorageRep = sysRoleDataStorageRep;
    }

    #region 查
    #region 分页查询角色数据权限信息
    /// <summary>
    /// 获取角色数据权限-分页。
    /// </summary>
    /// <returns></returns>
    [HttpPost("page")]
    public async Task<PageResult<SysRoleDataStorageOutput>> Page([FromQuery] SysRoleDataStorageSearch input)
    {
        // Each Where(condition, predicate) adds its filter only when the condition is true, so a
        // null SysRoleId or SysStorageId leaves that column unfiltered. Rows are ordered by
        // PageInputOrder.OrderBuilder(input) and paged with PageNo and PageSize.
        var sysRoleDataStorages = await _sysRoleDataStorageRep.DetachedEntities
        .Where(input.SysRoleId.HasValue, u => u.SysRoleId == input.SysRoleId)//角色ID
        .Where(input.SysStorageId.HasValue, u => u.SysStorageId == input.SysStorageId)//仓储ID
        .OrderBy(PageInputOrder.OrderBuilder(input)).ProjectToType<SysRoleDataStorageOutput>().ToADPagedListAsync(input.PageNo, input.PageSize);
        return sysRoleDataStorages;
    }
    #endregion
    #endregion

    #region 增
    #region 增加角色数据权限信息
    /// <summary>
    /// 增加角色数据权限
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("add")]
    public async Task Add(AddSysRoleDataStorageInput input)
    {
        // The mapped entity is inserted as-is, so any Id it carries comes from the input mapping.
        var sysRoleDataStorage = input.Adapt<SysRoleDataStorage>();
        await _sysRoleDataStorageRep.InsertAsync(sysRoleDataStorage);
    }
    #endregion
    #endregion

    [HttpPost("addOpStore")]
    public async Task AddOpStoreList(long roleId, List<long> list)
    {
        // New rows are built before anything is deleted, each with a fresh YitIdHelper id. For
        // example, roleId 5 and list [10, 11] give rows (5, 10) and (5, 11). A duplicate storage
        // id in the list gives two rows.
        var _list = new List<SysRoleDataStorage>();
        list.ForEach(item =>
        {
            var model = new SysRoleDataStorage();
            model.Id = YitIdHelper.NextId();
            model.SysStorageId = item;
            model.SysRoleId = roleId;
            _list.Add(model);
        });

        // All existing rows for the role are removed before the insert, so afterwards the role
        // holds exactly the given list. An empty list leaves the role with no storage links.
        var roleStoreInfo = await _sysRoleDataStorageRep.Where(p => p.SysRoleId == roleId).ToListAsync();
        if (roleStoreInfo.Count > 0)
        {
            await _sysRoleDataStorageRep.DeleteAsync(roleStoreInfo);
        }

        await _sysRoleDataStorageRep.InsertAsync(_list);
    }

    #region 删
    #region 删除角色数据权限信息
    /// <summary>
    /// 删除角色数据权限
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("delete")]
    public async Task Delete(DeleteSysRoleDataStorageInput input)
    {
        // Throws D1004 when no row has the given id.
        var sysRoleDataStorage = await _sysRoleDataStorageRep.FirstOrDefaultAsync(u => u.Id == input.Id) ?? throw Oops.Oh(ErrorCode.D1004);
        await _sysRoleDataStorageRep.DeleteAsync(sysRoleDataStorage);
    }
    #endregion
    #endregion

    #region 改
    #region 更新角色数据权限信息
    /// <summary>
    /// 更新角色数据权限
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("edit")]
    public async Task Update(UpdateSysRoleDataStorageInput input)
    {
        //先判断是否存在
        var isExist = await _sysRoleDataStorageRep.CountAsync(u => u.Id == input.Id, false) == 0;
        // isExist is true when the count is zero, meaning no row has this id, and then D1004 is
        // thrown.
        if (isExist) throw Oops.Oh(ErrorCode.D1004); //数据不存在不能编辑
        var sysRoleDataStorage = input.Adapt<SysRoleDataStorage>();
        // With ignoreNullValues set, properties that are null after mapping are not written, so a
        // partial input leaves those columns unchanged.
        await _sysRoleDataStorageRep.UpdateAsync(sysRoleDataStorage, ignoreNullValues: true);
    }
    #endregion
    #endregion

    #region 查询角色数据权限信息详细信息
    /// <summary>
    /// 查询角色数据权限详细
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("detail")]
    public async Task<SysRoleDataStorageOutput> Get(QueryeSysRoleDataStorageInput input)
    {
        return (await _sysRoleDataStorageRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == input.Id)).Adapt<SysRoleDataStorageOutput>();
    }
    #endregion

    #region 查询角色数据权限信息列表信息
    /// <summary>
    /// 查询角色数据权限列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("list")]
    public async Task<List<SysRoleDataStorageOutput>> List(SysRoleDataStorageInput input)
    {
        // These filters apply only when an id is greater than 0, so 0 means "any" here. Page
        // instead tests HasValue.
        return await _sysRoleDataStorageRep.DetachedEntities
            .Where(input.SysRoleId > 0, u => u.SysRoleId == input.SysRoleId)
            .Where(input.SysStorageId > 0, u => u.SysStorageId == input.SysStorageId)
            .ProjectToType<SysRoleDataStorageOutput>().ToListAsync();
    }
    #endregion
}
