namespace Norlavo.SYS.Core.Util;

/// <summary>
/// 流水号工具
/// </summary>
public static class NumUtil
{
    /// <summary>第一个流水号：1 左补 0 到 length 位，如 5 位为 00001</summary>
    public static string GetFirstSerialNum(int? length) => "1".PadLeft(length ?? 1, '0');

    /// <summary>下一个流水号：加 1 并保持位数，如 00009 之后为 00010</summary>
    public static string getNextSerialNum(string current) => (long.Parse(current) + 1).ToString().PadLeft(current.Length, '0');
}
