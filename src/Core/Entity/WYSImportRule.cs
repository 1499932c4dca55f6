/*
 * Header of an import template: file type, inbound or outbound kind, separator and several Is…
 * settings held as strings; column mappings are WYSImportRuleDefine rows pointing back via
 * WysImportRuleId.
 */
namespace Norlavo.SYS.Core.Entity;

/// <summary>
/// 导入规则：模板及其导入方式，列的对应见 WYSImportRuleDefine
/// </summary>
public class WYSImportRule : EntityTenant
{
    public string TemplateName { get; set; }

    public int FileType { get; set; }

    /// <summary>1 入库，2 出库</summary>
    public int InfomationType { get; set; }

    public string SplitChar { get; set; }

    public string IsHDMerge { get; set; }

    public string IsFailureBack { get; set; }

    public string IsActive { get; set; }

    public string Remark { get; set; }

    public string ExtendField { get; set; }
}
