namespace Norlavo.SYS.Application.Service.Test
{
    /// <summary>
    /// Redis 压测入参：规则编码 + 循环次数。
    /// </summary>
    public class TestRedisStressInput
    {
        /// <summary>
        /// 规则编码，如 SP.000040
        /// </summary>
        public string ruleCode { get; set; }
        /// <summary>
        /// 压测循环次数
        /// </summary>
        public int loopCount { get; set; }
    }

    /// <summary>
    /// 单次烟测入参：规则编码 ruleCode、最小持有时间 holdTxMs、是否提交外层事务 completeOuterTx、可选序列简称 serialName。
    /// </summary>
    public class TestAmbientTxCodeInput
    {
        /// <summary>
        /// 规则编码，例如 Test3，默认 Test22
        /// </summary>
        public string ruleCode { get; set; } = "Test22";
        /// <summary>
        /// 事务保持时间（毫秒），默认 3000
        /// </summary>
        public int holdTxMs { get; set; } = 3000;
        /// <summary>
        /// 是否提交外层事务，默认 true
        /// </summary>
        public bool completeOuterTx { get; set; } = true;
        /// <summary>
        /// 可选：指定流水明细 serialName；为空则自动扫描该规则下可用序列
        /// </summary>
        public string serialName { get; set; }
    }

    /// <summary>
    /// 生成单号入参：规则编码 ruleCode 必填，可选 serialName 指定某一条流水。
    /// </summary>
    public class TestGenerateCodeInput
    {
        /// <summary>
        /// 规则编码，例如 Test23
        /// </summary>
        public string ruleCode { get; set; }
        /// <summary>
        /// 可选：指定流水明细 serialName；为空则自动扫描第一条可用序列
        /// </summary>
        public string serialName { get; set; }
    }
}
