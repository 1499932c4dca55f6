using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 增加导入规则定义输入参数
    /// </summary>
    public class AddWYSImportRuleDefineInput : WYSImportRuleDefineInput
    {
    }
}
