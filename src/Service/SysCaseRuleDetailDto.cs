namespace Norlavo.SYS.Application.Service
{
    /// <summary>
    /// SysCaseRuleDetailDto自定义输出
    /// </summary>
    public class SysCaseRuleDetailDto
    {
        /// <summary>
        /// 主键id
        /// </summary>
        public long SysCaseRuleId { get; set; }

        /// <summary>
        /// 换算系数
        /// </summary>
        public decimal ConversionFactor { get; set; }

        /// <summary>
        /// 外箱名称id
        /// </summary>
        public long WysCaseNameId { get; set; }

        /// <summary>
        /// 外箱编码(客户物料编码)
        /// </summary>
        public string CaseCode { get; set; }

        /// <summary>
        /// 外箱名称
        /// </summary>
        public string CaseName { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal Num { get; set; }

        /// <summary>
        /// 扩展字段
        /// </summary>
        public string ExtendField { get; set; } = null;
    }
}
