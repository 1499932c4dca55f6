/*
 * Holds an attachment link's object type and business object id; the add variant adds nothing and
 * is mapped straight into a new row.
 */
using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 单据附件业务表输入参数
    /// </summary>
	public class SysFileObjectInput
    {
		public virtual int ObjectType { get; set; }

		public virtual long ObjectId { get; set; }

	}

    /// <summary>
    /// 增加单据附件业务表输入参数
    /// </summary>
    public class AddSysFileObjectInput : SysFileObjectInput
    {
    }
}
