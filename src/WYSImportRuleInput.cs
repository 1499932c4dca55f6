using Norlavo.SYS.Core;
using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core.Service;


namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 导入文件导入规则参数基础类
    /// </summary>
    public class WYSImportRuleInput
    {

        /// <summary>
        /// 导入规则name
        /// </summary>
        public virtual string TemplateName { get; set; }

        /// <summary>
        /// FileType
        /// </summary>
        public virtual int FileType { get; set; }

        /// <summary>
        /// FileId
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// 导入规则绑定对象Id
        /// </summary>
        public long ObjectId { get; set; }

        /// <summary>
        /// 信息类型 1 入库，2 出库
        /// </summary>
        public virtual int InfomationType { get; set; }

        /// <summary>
        /// 英文分割符
        /// </summary>
        public virtual string SplitChar { get; set; }

        /// <summary>
        /// 表头是否合并
        /// </summary>
        public virtual string IsHDMerge { get; set; }

        /// <summary>
        /// 失败是否返回
        /// </summary>
        public virtual string IsFailureBack { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public virtual string IsActive { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public virtual string Remark { get; set; }

        /// <summary>
        /// 冗余字段
        /// </summary>
        public virtual string ExtendField { get; set; }
    }
}
