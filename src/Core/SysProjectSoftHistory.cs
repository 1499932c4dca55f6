/*
 * One version record of a release, with its update notes, download count and optional installer
 * file.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 软件的版本历史：每个版本的更新内容、安装包文件与下载次数
/// </summary>
public class SysProjectSoftHistory : EntityTenant
{
    public long SysProjectSoftId { get; set; }

    public string Version { get; set; }

    public string UpdateDetail { get; set; }

    /// <summary>下载次数</summary>
    public int DownAount { get; set; }

    /// <summary>
    /// Nullable, because a version may have no installer file.
    /// </summary>
    public long? SysFileId { get; set; }

    public string Remark { get; set; }

    public string ExtendField { get; set; }
}
