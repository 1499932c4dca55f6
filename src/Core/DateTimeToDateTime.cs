/*
 * Converts between UTC and a time zone looked up by id; a blank id returns the input unchanged,
 * and an unknown id makes FindSystemTimeZoneById throw.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// UTC 与用户时区（IANA 名称，如 Asia/Shanghai）的时间转换；时区为空时不转换
/// </summary>
public static class DateTimeToDateTime
{
    public static DateTime ConvertUtcToDateTime(DateTime utc, string timezone)
        => string.IsNullOrWhiteSpace(timezone) ? utc
            : TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(timezone));

    /// <summary>
    /// Kind is reset to Unspecified so the value is read as wall-clock time in the given zone;
    /// 08:00 in Asia/Shanghai gives 00:00 UTC.
    /// </summary>
    public static DateTime ConvertDateTimeToUtc(DateTime local, string timezone)
        => string.IsNullOrWhiteSpace(timezone) ? local
            : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), TimeZoneInfo.FindSystemTimeZoneById(timezone));
}
