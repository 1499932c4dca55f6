using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 删除角色数据权限表输入参数
    /// </summary>
    public class DeleteSysRoleDataStorageInput : BaseId
    {
    }
}
