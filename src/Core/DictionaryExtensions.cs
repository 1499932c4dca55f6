/*
 * Reads and writes loosely typed form data in a string-keyed dictionary whose values may be
 * Newtonsoft JValue or JObject tokens. Every read goes through Find, which tries an exact key
 * first and then falls back to the first key that is equal ignoring case. JValue wrappers are
 * unwrapped to their raw value before text or type conversion. vGetJson and vToJson turn a nested
 * object or a JSON string into another dictionary of the same shape.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Norlavo.SYS.Core;

/// <summary>
/// 动态表单数据（Dictionary&lt;string, object&gt;，值可为 Newtonsoft 的 JValue/JObject）的读写扩展；键不区分大小写
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// The exact lookup is a hash probe; the case-insensitive fallback scans every key and takes
    /// the first match.
    /// </summary>
    private static object Find(Dictionary<string, object> dict, string key)
    {
        if (dict == null) return null;
        if (dict.TryGetValue(key, out var value)) return value;
        var match = dict.Keys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
        return match == null ? null : dict[match];
    }

    /// <summary>键的值的文本，没有或为空时为 ""</summary>
    public static string vGet(this Dictionary<string, object> dict, string key)
        => (Find(dict, key) switch { JValue jValue => jValue.Value, var found => found })?.ToString() ?? "";

    /// <summary>键的值转为 T，没有、为空或不能转换时为 defaultValue</summary>
    public static T vGet<T>(this Dictionary<string, object> dict, string key, T defaultValue = default)
    {
        var value = Find(dict, key) switch { JValue jValue => jValue.Value, var found => found };
        // A token left after unwrapping, such as a JObject or JArray, is never converted and
        // yields defaultValue; a JValue holding null does too.
        if (value == null || value is JToken) return defaultValue;
        try
        {
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Text "1" or "true" in any case gives true; any other text, such as "yes", gives
            // false instead of a conversion failure.
            if (target == typeof(bool) && value is string text) return (T)(object)(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
            // Converts to the underlying type, so for int? the text "12" becomes 12; "abc" throws
            // and falls to the catch.
            return (T)Convert.ChangeType(value, target);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    /// <summary>写入键的值（已有同名键时不区分大小写地覆盖）</summary>
    public static void vSet(this Dictionary<string, object> dict, string key, object value)
        => dict[dict.Keys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) ?? key] = value;

    /// <summary>键的值作为 JSON 对象，没有或为空时为空字典</summary>
    public static Dictionary<string, object> vGetJson(this Dictionary<string, object> dict, string key)
        => Find(dict, key) switch
        {
            JObject jObject => jObject.ToObject<Dictionary<string, object>>(),
            Dictionary<string, object> inner => inner,
            string text => text.vToJson(),
            _ => new Dictionary<string, object>(),
        };

    /// <summary>JSON 文本转为字典，为空时为空字典</summary>
    public static Dictionary<string, object> vToJson(this string json)
        => string.IsNullOrWhiteSpace(json) ? new Dictionary<string, object>() : JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
}
