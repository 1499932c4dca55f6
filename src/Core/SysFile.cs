/*
 * Entity for one stored file: the storage location, bucket, original name, suffix and size, plus
 * the path and object name that together give its address.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 文件（表 sys_file）：访问地址为 FilePath/FileObjectName
/// </summary>
[Table("sys_file")]
public class SysFile : EntityTenant
{
    /// <summary>存储位置（FileLocation）</summary>
    public int FileLocation { get; set; }

    public string FileBucket { get; set; }

    public string FileOriginName { get; set; }

    public string FileSuffix { get; set; }

    /// <summary>
    /// The size is stored as text, not as a number.
    /// </summary>
    public string FileSizeKb { get; set; }

    public string FilePath { get; set; }

    public string FileObjectName { get; set; }
}
