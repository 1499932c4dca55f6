/*
 * Paged search input for role data permission entries; both ids are nullable so a caller can leave
 * either unset.
 */
using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 角色数据权限表检索输入参数
    /// </summary>
    public class SysRoleDataStorageSearch : PageInputBase
    {
        public virtual long? SysRoleId { get; set; }
        public virtual long? SysStorageId { get; set; }
    }
}
