/*
 * Turns an enum value into display text taken from its Description attribute.
 */
using System.ComponentModel;
using System.Reflection;

namespace Norlavo.SYS.Core.Util;

/// <summary>
/// 枚举扩展
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// 枚举值的 [Description]，没有时为名称
    /// </summary>
    public static string GetDescription(this System.Enum value)
    {
        // Undefined values and flag combinations have no matching field, so field is null and the
        // ToString text (a number or "A, B") is returned.
        var field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
