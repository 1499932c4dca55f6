/*
 * Produces a change summary between two objects by comparing their simple properties that share a
 * name.
 */
namespace Norlavo.SYS.Core.Util;

/// <summary>
/// 属性比较工具
/// </summary>
public static class PropertyInfoUtil
{
    /// <summary>
    /// 比较两个对象同名的简单属性，写出变化："属性:旧值->新值;"；before 为空时旧值都为空，新值为空的属性不算变化（更新时忽略空值），ignore 中的属性不比较
    /// </summary>
    public static string DifferenceComparison<T1, T2>(T1 before, T2 after, List<string> ignore)
    {
        var text = new System.Text.StringBuilder();
        // Properties come from T2 only. A name missing on T1 reads as null and so shows as changed
        // from empty. Primitives, enums, strings, decimals and DateTime count as simple, including
        // their nullable forms.
        foreach (var property in typeof(T2).GetProperties().Where(p => IsSimple(p.PropertyType) && !(ignore ?? new List<string>()).Contains(p.Name)))
        {
            var newValue = property.GetValue(after)?.ToString();
            var oldValue = before == null ? null : typeof(T1).GetProperty(property.Name)?.GetValue(before)?.ToString();
            // Values are compared as ToString text. For example, Sort going from 1 to 2 appends
            // "Sort:1->2;", while an unchanged Sort or a null new value appends nothing.
            if (newValue != null && oldValue != newValue) text.Append($"{property.Name}:{oldValue}->{newValue};");
        }
        return text.ToString();
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
    }
}
