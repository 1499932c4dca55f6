using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Used for paged searches of rule fields. The value-type criteria are nullable, so a criterion
    /// the caller leaves out stays null instead of turning into 0, which would be a real position
    /// or type.
    /// </summary>
    public class WYSImportRuleDefineSearch : PageInputBase
    {
        /// <summary>
        /// 规则编号
        /// </summary>
        public virtual long? WysImportRuleId { get; set; }

        /// <summary>
        /// 字段描述
        /// </summary>
        public virtual string FieldDesc { get; set; }

        /// <summary>
        /// 开始位置
        /// </summary>
        public virtual int? StartPos { get; set; }

        /// <summary>
        /// 结束位置
        /// </summary>
        public virtual int? EndPos { get; set; }

        /// <summary>
        /// 表名
        /// </summary>
        public virtual string SysTableName { get; set; }

        /// <summary>
        /// 表名字段
        /// </summary>
        public virtual string SysTableField { get; set; }

        /// <summary>
        /// 字段类型 1成员属性 2原值入库 3默认值
        /// </summary>
        public virtual int? FieldType { get; set; }

        /// <summary>
        /// 默认值字段类型为默认值时，默认值
        /// </summary>
        public virtual string DefaultValue { get; set; }

        /// <summary>
        /// 是否为关键字段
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
