/*
 * Builds the MinIO settings object from configuration rows by reflection, matching each row's Code
 * to a property name.
 */
using Microsoft.EntityFrameworkCore;
using Norlavo.SYS.Application.Service.System.Config.Dto;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统参数服务
/// </summary>
public class SysConfigService : ISysConfigService, ITransient
{
    private readonly IRepository<SysConfig> _sysConfigRep;

    public SysConfigService(IRepository<SysConfig> sysConfigRep)
    {
        _sysConfigRep = sysConfigRep;
    }

    /// <summary>
    /// GroupCode 为 MINIO_CONFIG 的参数：Code 为 MINIO_CONFIG 的属性名，Value 为其值
    /// </summary>
    public async Task<ConfigModel.MINIO_CONFIG> GetMinioConfigInfo()
    {
        var config = new ConfigModel.MINIO_CONFIG();
        foreach (var row in await _sysConfigRep.DetachedEntities.Where(c => c.GroupCode == nameof(ConfigModel.MINIO_CONFIG)).ToListAsync())
            typeof(ConfigModel.MINIO_CONFIG).GetProperty(row.Code)?.SetValue(config, row.Value);
        return config;
    }
}
