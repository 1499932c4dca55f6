/*
 * Serializes with Newtonsoft defaults, and rewrites JSON so every object property name starts
 * lower-case, recursing through nested objects and arrays.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Norlavo.SYS.Core;

/// <summary>
/// JSON 工具
/// </summary>
public static class JsonUtil
{
    public static string ToJson(object value) => JsonConvert.SerializeObject(value);

    /// <summary>
    /// JSON 对象的属性名（含嵌套）首字母小写；空文本原样返回
    /// </summary>
    public static string ConvertToCamelCase(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return json;
        // Any JSON value parses, so an array of objects or a bare scalar also works; invalid JSON
        // throws.
        var token = JToken.Parse(json);
        Camel(token);
        return token.ToString(Formatting.None);
    }

    private static void Camel(JToken token)
    {
        if (token is JObject jObject)
        {
            // ToList snapshots the properties because Replace changes the object's property
            // collection during the loop.
            foreach (var property in jObject.Properties().ToList())
            {
                Camel(property.Value);
                // Only the first character changes: "UserName" becomes "userName", "URL" becomes
                // "uRL". Children are converted first, so the value moved into the new property is
                // already done.
                var name = property.Name.Length == 0 ? property.Name : char.ToLowerInvariant(property.Name[0]) + property.Name[1..];
                if (name != property.Name) property.Replace(new JProperty(name, property.Value));
            }
        }
        else if (token is JArray jArray)
        {
            foreach (var item in jArray) Camel(item);
        }
    }
}
