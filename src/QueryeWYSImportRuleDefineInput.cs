using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 查询导入规则定义输入参数
    /// </summary>
    public class QueryeWYSImportRuleDefineInput : BaseId
    {
    }
}
