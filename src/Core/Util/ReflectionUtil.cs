/*
 * Reads one public property by name through reflection and converts its value to T.
 */
namespace Norlavo.SYS.Core.Util;

/// <summary>
/// 反射工具
/// </summary>
public static class ReflectionUtil
{
    /// <summary>
    /// 读取对象的一个属性值并转换为 T；对象为空或无此属性时为 default
    /// </summary>
    public static T GetPropertiesAndValues<T>(object entity, string propertyName)
    {
        var value = entity?.GetType().GetProperty(propertyName)?.GetValue(entity);
        // ChangeType throws when the value is not convertible, for example "abc" into int.
        return value == null ? default : (T)Convert.ChangeType(value, typeof(T));
    }
}
