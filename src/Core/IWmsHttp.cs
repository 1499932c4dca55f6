namespace Norlavo.SYS.Core;

/// <summary>
/// WMS 的 HTTP 调用
/// </summary>
public interface IWmsHttp
{
    /// <summary>
    /// 把打印任务（JSON）POST 给打印服务，url 为空时用设置 WmsHttp:PrintUrl；返回打印服务的应答
    /// </summary>
    Task<object> PrintData(string url, string jsonBody);
}
