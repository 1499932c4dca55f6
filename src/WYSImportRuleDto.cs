using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core;
namespace Norlavo.SYS.Application
{
    /// <summary>
    /// This is a flat view of an import rule. The three flags are strings here, while
    /// WYSImportRuleSearch holds them as bool. InfomationType is 1 for inbound and 2 for outbound.
    /// </summary>
    public class WYSImportRuleDto
    {

        /// <summary>
        /// 导入规则name
        /// </summary>
        public string TemplateName { get; set; }

        /// <summary>
        /// FileType
        /// </summary>
        public int FileType { get; set; }

        /// <summary>
        /// 信息类型 1 入库，2 出库
        /// </summary>
        public int InfomationType { get; set; }

        /// <summary>
        /// 英文分割符
        /// </summary>
        public string SplitChar { get; set; }

        /// <summary>
        /// 表头是否合并
        /// </summary>
        public string IsHDMerge { get; set; }

        /// <summary>
        /// 失败是否返回
        /// </summary>
        public string IsFailureBack { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public string IsActive { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 冗余字段
        /// </summary>
        public string ExtendField { get; set; }

        /// <summary>
        /// 主键Id
        /// </summary>
        public long Id { get; set; }
    }
}
