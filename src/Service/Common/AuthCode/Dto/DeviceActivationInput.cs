using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.Dto;

/// <summary>
/// 设备激活输入参数
/// </summary>
public class DeviceActivationInput
{
    /// <summary>
    /// 授权序列号
    /// </summary>
    [Required(ErrorMessage = "授权序列号不能为空")]
    public string AuthSerial { get; set; } = default!;

    /// <summary>
    /// 设备特征码
    /// </summary>
    [Required(ErrorMessage = "设备特征码不能为空")]
    public string DeviceFingerprint { get; set; } = default!;
    
    /// <summary>
    /// 客户端IP
    /// </summary>
    public string? ClientIP { get; set; }
}

/// <summary>
/// 授权信息查询输入参数
/// </summary>
public class QueryAuthInfoInput
{
    /// <summary>
    /// 授权序列号
    /// </summary>
    public string? AuthSerial { get; set; }
    
    /// <summary>
    /// 激活状态
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// 页码
    /// </summary>
    public int PageIndex { get; set; } = 1;

    /// <summary>
    /// 页大小
    /// </summary>
    public int PageSize { get; set; } = 20;
}
