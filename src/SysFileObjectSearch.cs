/*
 * Paged search input; a null ObjectType or ObjectId leaves that filter out, so both null lists
 * every link page by page.
 */
using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 单据附件业务表检索输入参数
    /// </summary>
    public class SysFileObjectSearch : PageInputBase
    {
        public virtual int? ObjectType { get; set; }
        public virtual long? ObjectId { get; set; }
    }
}
