/*
 * Records an uploaded license package and the device and request details of its activation. Status
 * is plain text rather than an enum, so comparisons must match UPLOADED or ACTIVATED exactly.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 授权记录：上传的序列号及其激活码（.lic 文件内容），激活后记下设备特征码、IP 与时间
/// </summary>
public class AuthInfo : EntityBase
{
    public string AuthSerial { get; set; }

    public string DeviceActivationCode { get; set; }

    /// <summary>UPLOADED 或 ACTIVATED</summary>
    public string Status { get; set; }

    public string OriginalFileName { get; set; }

    /// <summary>授权包（ZIP）的 SHA-256</summary>
    public string FileHash { get; set; }

    public string DeviceFingerprint { get; set; }

    public string ActivationIP { get; set; }

    public DateTime? ActivationTime { get; set; }
}
