using Furion.DatabaseAccessor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 更新(SysLanguage)表输入参数
    /// </summary>
    public class UpdatesyslanguageInput : syslanguageInput
    {
		/// <summary>
		/// id
		/// </summary>
		[Required(ErrorMessage = "不能为空")]
		public long Id { get; set; }
    }
}
