namespace Norlavo.SYS.Core;

/// <summary>
/// 统一返回结果：错误时 Success = false，Code 为 HTTP 状态码，Message 为错误信息
/// </summary>
public class XnRestfulResult<T>
{
    /// <summary>状态码</summary>
    public int? Code { get; set; }

    /// <summary>是否成功</summary>
    public bool Success { get; set; }

    /// <summary>数据</summary>
    public T Data { get; set; }

    /// <summary>错误信息</summary>
    public object Message { get; set; }
}
