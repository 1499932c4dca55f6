namespace Norlavo.SYS.Core.Service;

/// <summary>
/// 向外部系统推送数据
/// </summary>
public interface IPostHttpService
{
    /// <summary>
    /// 把 JSON POST 到接口编码对应的地址（设置 OpenApi:{interfaceCode}），返回对方的应答
    /// </summary>
    Task<string> PostingData(string json, string interfaceCode);
}
