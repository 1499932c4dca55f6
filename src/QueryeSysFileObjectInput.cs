using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 单据附件业务表查询输入参数
    /// </summary>
    public class QueryeSysFileObjectInput : BaseId
    {
    }
}
