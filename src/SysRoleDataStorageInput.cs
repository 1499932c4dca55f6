/*
 * Holds the role id and storage id of a role data permission entry; the add variant adds no
 * members and is mapped onto a new SysRoleDataStorage.
 */
using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 角色数据权限表输入参数
    /// </summary>
	public class SysRoleDataStorageInput
    {
		public virtual long SysRoleId { get; set; }

		public virtual long SysStorageId { get; set; }

	}

    /// <summary>
    /// 增加角色数据权限表输入参数
    /// </summary>
    public class AddSysRoleDataStorageInput : SysRoleDataStorageInput
    {
    }
}
