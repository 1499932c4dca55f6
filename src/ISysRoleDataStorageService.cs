using System.Collections.Generic;
using System.Threading.Tasks;
using Norlavo.SYS.Application;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;
/// <summary>
/// 系统角色数据存储服务接口
/// </summary>
public interface ISysRoleDataStorageService
{
    /// <summary>
    /// 将操作存储权限赋给角色
    /// </summary>
    /// <param name="roleId"></param>
    /// <param name="list"></param>
    /// <returns></returns>
    Task AddOpStoreList(long roleId, List<long> list);

    /// <summary>
    /// 新增系统角色数据存储
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Add(AddSysRoleDataStorageInput input);

    /// <summary>
    /// 删除系统角色数据存储
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Delete(DeleteSysRoleDataStorageInput input);

    /// <summary>
    /// 获取系统角色数据存储
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<SysRoleDataStorageOutput> Get(QueryeSysRoleDataStorageInput input);

    /// <summary>
    /// 获取系统角色数据存储列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<List<SysRoleDataStorageOutput>> List(SysRoleDataStorageInput input);

    /// <summary>
    /// 获取系统角色数据存储分页列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task<PageResult<SysRoleDataStorageOutput>> Page(SysRoleDataStorageSearch input);

    /// <summary>
    /// 更新系统角色数据存储
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    Task Update(UpdateSysRoleDataStorageInput input);
}
