namespace Norlavo.SYS.Core.Enum;

/// <summary>
/// 文件存储位置
/// </summary>
public enum FileLocation
{
    /// <summary>本地</summary>
    Local = 1,

    /// <summary>阿里云</summary>
    AliYun = 2,

    /// <summary>腾讯云</summary>
    Tencent = 3,

    /// <summary>Minio</summary>
    Minio = 4,
}
