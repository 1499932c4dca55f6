using System;
using System.Collections.Generic;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.Dto;

/// <summary>
/// 授权信息输出参数
/// </summary>
public class AuthInfoOutput
{
    /// <summary>
    /// 授权序列号
    /// </summary>
    public string AuthSerial { get; set; } = default!;

    /// <summary>
    /// 授权状态
    /// </summary>
    public string Status { get; set; } = default!;
    
    /// <summary>
    /// 激活IP
    /// </summary>
    public string? ActivationIP { get; set; }
    
    /// <summary>
    /// 激活时间
    /// </summary>
    public DateTime? ActivationTime { get; set; }

    /// <summary>
    /// 设备特征码
    /// </summary>
    public string? DeviceFingerprint { get; set; }
    
    /// <summary>
    /// 设备激活码
    /// </summary>
    public string? DeviceActivationCode { get; set; }
    
    /// <summary>
    /// 创建时间
    /// </summary>
    public DateTime CreateTime { get; set; }
}

/// <summary>
/// 授权信息查询输出参数
/// </summary>
public class QueryAuthInfoOutput
{
    /// <summary>
    /// 授权信息列表
    /// </summary>
    public List<AuthInfoOutput> Items { get; set; } = new List<AuthInfoOutput>();
    
    /// <summary>
    /// 总记录数
    /// </summary>
    public int TotalCount { get; set; }
    
    /// <summary>
    /// 页码
    /// </summary>
    public int PageIndex { get; set; }
    
    /// <summary>
    /// 页大小
    /// </summary>
    public int PageSize { get; set; }
}

/// <summary>
/// 设备激活输出参数
/// </summary>
public class DeviceActivationOutput
{
    /// <summary>
    /// 激活是否成功
    /// </summary>
    public bool Success { get; set; }
    
    /// <summary>
    /// 激活消息
    /// </summary>
    public string Message { get; set; } = default!;
    
    /// <summary>
    /// 设备激活码
    /// </summary>
    public string? ActivationCode { get; set; }
    
    /// <summary>
    /// 授权信息
    /// </summary>
    public AuthInfoOutput? AuthInfo { get; set; }
}

/// <summary>
/// 授权码上传输出参数
/// </summary>
public class UploadAuthFileOutput
{
    /// <summary>
    /// 操作是否成功
    /// </summary>
    public bool Success { get; set; }
    
    /// <summary>
    /// 操作消息
    /// </summary>
    public string Message { get; set; } = default!;
    
    /// <summary>
    /// 授权序列号
    /// </summary>
    public string? AuthSerial { get; set; }
    
    /// <summary>
    /// 设备激活码（激活时生成）
    /// </summary>
    public string? DeviceActivationCode { get; set; }
    
    /// <summary>
    /// 处理的记录数（用于文件上传）
    /// </summary>
    public int ProcessedCount { get; set; }
    
    /// <summary>
    /// 失败的记录数（用于文件上传）
    /// </summary>
    public int FailedCount { get; set; }
    
    /// <summary>
    /// 授权序列号列表（用于JSON文件上传）
    /// </summary>
    public List<string> AuthSerials { get; set; } = new List<string>();
    
    /// <summary>
    /// 失败项目列表（用于JSON文件上传）
    /// </summary>
    public List<string> FailedItems { get; set; } = new List<string>();
}
