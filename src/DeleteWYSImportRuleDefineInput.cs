using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core.Service;


namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 删除导入规则定义输入参数
    /// </summary>
    public class DeleteWYSImportRuleDefineInput : BaseId
    {
         /// <summary>
        /// ID数组
        /// </summary>
        public List<long> Ids { get; set; }
    }
}
