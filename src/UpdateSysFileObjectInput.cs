using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 更新单据附件业务表输入参数
    /// </summary>
    public class UpdateSysFileObjectInput : SysFileObjectInput
    {
		/// <summary>
		/// Id主键
		/// </summary>
		[Required(ErrorMessage = "Id主键不能为空")]
		public long Id { get; set; }
    }
}
