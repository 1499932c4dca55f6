using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 导入规则定义分页查询输入参数
    /// </summary>
    public class WYSImportRuleDefineSearch : PageInputBase
    {
        /// <summary>
        /// WYSImportRuleId
        /// </summary>
        public virtual long? WysImportRuleId { get; set; }

        /// <summary>
        /// 字段描述
        /// </summary>
        public virtual string FieldDesc { get; set; }

        /// <summary>
        /// 起始位置
        /// </summary>
        public virtual int? StartPos { get; set; }

        /// <summary>
        /// 结束位置
        /// </summary>
        public virtual int? EndPos { get; set; }

        /// <summary>
        /// 目的表名
        /// </summary>
        public virtual string SysTableName { get; set; }

        /// <summary>
        /// 目的表字段
        /// </summary>
        public virtual string SysTableField { get; set; }

        /// <summary>
        /// 字段类型
        /// </summary>
        public virtual int? FieldType { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public virtual string DefaultValue { get; set; }

        /// <summary>
        /// 关键字段
        /// </summary>
        public virtual string IsKeyField { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public virtual string Remark { get; set; }

        /// <summary>
        /// 扩展字段
        /// </summary>
        public virtual string ExtendField { get; set; }
    }
}
