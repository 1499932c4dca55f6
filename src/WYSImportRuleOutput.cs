using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 导入文件导入规则输出参数
    /// </summary>
    public class WYSImportRuleOutput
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
        /// FileId
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 主键Id
        /// </summary>
        public long Id { get; set; }
    }


    /// <summary>
    /// This pairs the object an import rule is bound to with a file id and that file's name. It
    /// carries only the link fields, not the rule itself. ObjectId matches
    /// WYSImportRuleInput.ObjectId, and FileId with FileName match the same fields on
    /// WYSImportRuleOutput.
    /// </summary>
    public class WYSImportRuleFileNameOutput
    {
        /// <summary>
        /// 对象ID
        /// </summary>
        public long ObjectId { get; set; }

        /// <summary>
        /// 文件ID
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName { get; set; }
    }
}
