namespace Norlavo.SYS.Core;

/// <summary>
/// 编码规则明细的类型
/// </summary>
public enum PartType
{
    /// <summary>固定值</summary>
    FixedValue = 1,

    /// <summary>日期时间（PartValue 为格式）</summary>
    DateTime = 2,

    /// <summary>流水号</summary>
    SerialNumber = 3,

    /// <summary>流水号转 32 进制</summary>
    SerialNumberToBinary = 4,
}
