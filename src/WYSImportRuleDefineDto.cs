namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 导入规则定义表输入参数
    /// </summary>
    public class WYSImportRuleDefineDto
    {
        /// <summary>
        /// 规则编号
        /// </summary>
        public long WysImportRuleId { get; set; }

        /// <summary>
        /// 字段描述
        /// </summary>
        public string FieldDesc { get; set; }

        /// <summary>
        /// 开始位置
        /// </summary>
        public int StartPos { get; set; }

        /// <summary>
        /// 结束位置
        /// </summary>
        public int EndPos { get; set; }

        /// <summary>
        /// 表名
        /// </summary>
        public string SysTableName { get; set; }

        /// <summary>
        /// 表名字段
        /// </summary>
        public string SysTableField { get; set; }

        /// <summary>
        /// 字段类型 1成员属性 2原值入库 3默认值
        /// </summary>
        public int FieldType { get; set; }

        /// <summary>
        /// 默认值字段类型为默认值时，默认值
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// 是否为关键字段
        /// </summary>
        public string IsKeyField { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 扩展字段
        /// </summary>
        public string ExtendField { get; set; }

        /// <summary>
        /// 主键Id
        /// </summary>
        public long Id { get; set; }
    }
}
