using System.ComponentModel;
using System.Reflection;

namespace Norlavo.SYS.Core.Util;

/// <summary>
/// 枚举扩展
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// 枚举值的 [Description]（同值的别名取先声明的一项），没有时为名称
    /// </summary>
    public static string GetDescription(this System.Enum value)
    {
        var field = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => Equals(f.GetValue(null), value));
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
