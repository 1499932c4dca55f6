/*
 * Wraps the Consul key-value HTTP calls over one shared HttpClient. Each method builds its URL
 * from the configured address and the key, sends one request and maps the reply. Only
 * SetValueAsync throws on a failed HTTP status. The readers return null or an empty dictionary
 * instead, and DeleteValuesAsync returns false.
 */
using System.Text;
using Furion;
using Newtonsoft.Json.Linq;

namespace Norlavo.SYS.Core.Util;

/// <summary>
/// Consul 键值存储（HTTP 接口 /v1/kv），地址取自设置 ConsulAddress
/// </summary>
public static class ConsulHelper
{
    /// <summary>
    /// One static client serves every call, so no new connection pool is opened per request.
    /// </summary>
    private static readonly HttpClient Client = new();

    /// <summary>Consul 地址</summary>
    public static string ConsulAddress => App.Configuration["ConsulAddress"]?.TrimEnd('/');

    private static string Url(string key) => $"{ConsulAddress}/v1/kv/{key}";

    /// <summary>写入一个键</summary>
    public static async Task SetValueAsync(string key, string value)
    {
        // A null value is sent as an empty body, so the key is still written, with no data.
        using var response = await Client.PutAsync(Url(key), new StringContent(value ?? "", Encoding.UTF8));
        response.EnsureSuccessStatusCode();
    }

    /// <summary>读取一个键的值，键不存在时为 null</summary>
    public static async Task<string> GetValueAsync(string key)
    {
        // With ?raw, Consul returns the bare stored value instead of the JSON envelope, so no
        // Base64 decoding is needed here.
        using var response = await Client.GetAsync(Url(key) + "?raw");
        return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null;
    }

    /// <summary>读取前缀下的全部键值（键 → 值）</summary>
    public static async Task<object> GetValuesAsync(string prefix)
    {
        // With ?recurse, Consul returns a JSON array of every key under the prefix, each with a
        // Base64-encoded Value.
        using var response = await Client.GetAsync(Url(prefix) + "?recurse");
        var values = new Dictionary<string, string>();
        if (!response.IsSuccessStatusCode) return values;
        foreach (var item in JArray.Parse(await response.Content.ReadAsStringAsync()))
        {
            var value = item.Value<string>("Value");
            // A null Value (a key with no data) stays null; any other value is Base64-decoded and
            // read as UTF-8. A repeated key overwrites the earlier entry instead of throwing.
            values[item.Value<string>("Key")] = value == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
        return values;
    }

    /// <summary>删除一个键</summary>
    public static async Task<bool> DeleteValuesAsync(string key)
    {
        using var response = await Client.DeleteAsync(Url(key));
        // Consul answers a delete with the body true or false. A body that will not parse counts
        // as false.
        return response.IsSuccessStatusCode && bool.TryParse(await response.Content.ReadAsStringAsync(), out var deleted) && deleted;
    }
}
