/*
 * Posts JSON to an address looked up by interface code in configuration and returns the raw
 * response body.
 */
using System.Text;
using Furion;
using Furion.DependencyInjection;

namespace Norlavo.SYS.Core.Service;

/// <summary>
/// 向外部系统推送数据：地址取自设置 OpenApi:{接口编码}
/// </summary>
public class PostHttpService : IPostHttpService, ITransient
{
    /// <summary>
    /// One static HttpClient shared by all instances, although the service itself is transient.
    /// </summary>
    private static readonly HttpClient Client = new();

    public async Task<string> PostingData(string json, string interfaceCode)
    {
        using var response = await Client.PostAsync(App.Configuration[$"OpenApi:{interfaceCode}"], new StringContent(json, Encoding.UTF8, "application/json"));
        return await response.Content.ReadAsStringAsync();
    }
}
