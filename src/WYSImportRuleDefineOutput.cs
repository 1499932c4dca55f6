using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 导入文件导入规则字段定义输出参数
    /// </summary>
    public class WYSImportRuleDefineOutput
    {

        /// <summary>
        /// WYSImportRuleId
        /// </summary>
        public long WysImportRuleId { get; set; }

        /// <summary>
        /// 字段描述
        /// </summary>
        public string FieldDesc { get; set; }

        /// <summary>
        /// 起始位置
        /// </summary>
        public int StartPos { get; set; }

        /// <summary>
        /// 结束位置
        /// </summary>
        public int EndPos { get; set; }

        /// <summary>
        /// 目的表名
        /// </summary>
        public string SysTableName { get; set; }

        /// <summary>
        /// 目的表字段
        /// </summary>
        public string SysTableField { get; set; }

        /// <summary>
        /// 字段类型
        /// </summary>
        public int FieldType { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// 关键字段
        /// </summary>
        public string IsKeyField { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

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
