/*
 * Posts a JSON body to the WMS print endpoint through one static HttpClient and returns the
 * response body as a string.
 */
using System.Text;
using Furion;
using Furion.DependencyInjection;

namespace Norlavo.SYS.Core;

/// <summary>
/// WMS 的 HTTP 调用
/// </summary>
public class WmsHttp : IWmsHttp, ITransient
{
    private static readonly HttpClient Client = new();

    public async Task<object> PrintData(string url, string jsonBody)
    {
        // An empty url falls back to the WmsHttp:PrintUrl setting.
        using var response = await Client.PostAsync(string.IsNullOrEmpty(url) ? App.Configuration["WmsHttp:PrintUrl"] : url,
            new StringContent(jsonBody, Encoding.UTF8, "application/json"));
        // A non-success status throws here, so callers never receive an error body.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }
}
