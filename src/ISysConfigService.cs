using Norlavo.SYS.Application.Service.System.Config.Dto;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统参数服务
/// </summary>
public interface ISysConfigService
{
    /// <summary>文件服务器（MinIO）参数</summary>
    Task<ConfigModel.MINIO_CONFIG> GetMinioConfigInfo();
}
