using Norlavo.SYS.Core;
using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 编辑导入规则定义输入参数
    /// </summary>
    public class UpdateWYSImportRuleDefineInput : WYSImportRuleDefineInput
    {
        /// <summary>
        /// Id主键
        /// </summary>
        [Required(ErrorMessage = "Id主键不能为空")]
        public long Id { get; set; }
    }
}
