using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 导入规则分页查询输入参数
    /// </summary>
    public class WYSImportRuleSearch : PageInputBase
    {

        /// <summary>
        /// 导入规则name
        /// </summary>
        public virtual string TemplateName { get; set; }

        /// <summary>
        /// FileType
        /// </summary>
        public virtual int? FileType { get; set; }

        /// <summary>
        /// 信息类型 1 入库，2 出库
        /// </summary>
        public virtual int? InfomationType { get; set; }

        /// <summary>
        /// 英文分割符
        /// </summary>
        public virtual string SplitChar { get; set; }

        /// <summary>
        /// 表头是否合并
        /// </summary>
        public virtual bool IsHDMerge { get; set; }

        /// <summary>
        /// 失败是否返回
        /// </summary>
        public virtual bool IsFailureBack { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public virtual bool IsActive { get; set; }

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
