namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Shared by the add and update inputs, so a field added here reaches both. Omitted numbers
    /// bind as 0. Unlike the other fields, RowStatus is not virtual, and it starts at 16 unless the
    /// caller sends a value.
    /// </summary>
    public class WYSImportRuleDefineInput
    {
        /// <summary>
        /// 规则编号
        /// </summary>
        public virtual long WysImportRuleId { get; set; }
        /// <summary>
        /// 字段描述
        /// </summary>
        public virtual string FieldDesc { get; set; }
        /// <summary>
        /// 开始位置
        /// </summary>
        public virtual int StartPos { get; set; }
        /// <summary>
        /// 结束位置
        /// </summary>
        public virtual int EndPos { get; set; }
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
        public virtual int FieldType { get; set; }
        /// <summary>
        /// 默认值字段类型为默认值时，默认值
        /// </summary>
        public virtual string DefaultValue { get; set; }
        /// <summary>
        ///  是否为关键字段
        /// </summary>
        public virtual string IsKeyField { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public virtual int Sort { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public virtual string Remark { get; set; }
        /// <summary>
        /// 扩展字段
        /// </summary>
        public virtual string ExtendField { get; set; }
        /// <summary>
        ///  有效状态
        /// </summary>
        public int RowStatus { get; set; } = (int)Norlavo.SYS.Core.RowStatus.Edit;


    }
}
