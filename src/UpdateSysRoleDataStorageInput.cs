using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 更新角色数据权限表输入参数
    /// </summary>
    public class UpdateSysRoleDataStorageInput : SysRoleDataStorageInput
    {
		/// <summary>
		/// Id主键
		/// </summary>
		[Required(ErrorMessage = "Id主键不能为空")]
		public long Id { get; set; }
    }
}
