/*
 * Serves an anonymous POST that tells a client app whether a newer release exists for its AppKey
 * and, if so, where to download it. The request's Version must match one of the project's
 * non-deleted history entries, and the newest entry by CreatedTime decides the answer. Every
 * failure, including already being current, is thrown and caught inside ModuleInfo. The caller
 * therefore gets a result object whose Data.ok flag and downPath tell the outcome.
 */
#region

using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using NPOI.OpenXmlFormats.Dml;
using Norlavo.SYS.Application.Service.BasicTable;
using Norlavo.SYS.Application.Service.ProjectSoft.Dto;
using Norlavo.SYS.Application.Service.System.Config.Dto;
using Norlavo.SYS.Core;
using static Norlavo.SYS.Application.Service.System.Config.Dto.ConfigModel;

#endregion

namespace Norlavo.SYS.Application.Service.ProjectSoft;

[ApiDescriptionSettings("sysProjectSoft", Name = "动态表单服务", Order = 100), Route("/AuthozizamanInfo/Authozizaman/GetFurtherService")]
[AllowAnonymous]
public class AuthozizamanService : IDynamicApiController, ITransient, IPrivateDependency
{

    private readonly IRepository<SysProjectSoft, MasterDbContextLocator> _sysProjectSoftRep;

    private readonly IRepository<SysProjectSoftHistory, MasterDbContextLocator> _sysProjectSoftHistoryRep;

    private readonly ISysConfigService _sysConfigService;

    private readonly IRepository<SysFile> _sysFileRep;

    public AuthozizamanService(IRepository<SysProjectSoft, MasterDbContextLocator> sysProjectSoftRep, IRepository<SysProjectSoftHistory, MasterDbContextLocator> sysProjectSoftHistoryRep, ISysConfigService sysConfigService, IRepository<SysFile> sysFileRep)
    {
        _sysProjectSoftRep = sysProjectSoftRep;
        _sysProjectSoftHistoryRep = sysProjectSoftHistoryRep;
        _sysConfigService = sysConfigService;
        _sysFileRep = sysFileRep;
    }

    /// <summary>
    /// 更新信息
    /// {
    ///  "AppKey": "Test1",
    ///  "Version": "0.0.2-e50bf1f8"
    /// }
    /// </summary>
    /// <returns></returns>
    [HttpPost("6/ModuleInfo")]
    public async Task<object> GetFurtherService([FromBody] IdInputDTO input)
    {
        return await ModuleInfo(input);
    }

    private async Task<object> ModuleInfo(IdInputDTO input)
    {
        // The result starts as a failure with code 500 and only switches to success at the end of
        // the try. Any throw keeps these values, and the catch puts the error message into both
        // Message and downPath.
        var result = new XnRestfulResult<object>() { Success = false, Code = 500, Message = "更新失败！" };
        try
        {
            string appKey = input.AppKey;
            string version = input.Version;
            if (string.IsNullOrWhiteSpace(appKey)) throw new Exception("缺少AppKey参数");
            if (string.IsNullOrWhiteSpace(version)) throw new Exception("缺少Version参数");
            // Because ignoreQueryFilters is set, the explicit !IsDeleted condition is what
            // excludes deleted rows here and in the history query.
            var soft = await _sysProjectSoftRep.Where(x => x.AppKey == appKey && !x.IsDeleted, ignoreQueryFilters: true).FirstOrDefaultAsync();
            if (soft == null) throw new Exception($"未查到项目[{appKey}]的信息，请联系管理员！");
            var historys = await _sysProjectSoftHistoryRep.Where(x => x.SysProjectSoftId == soft.Id && !x.IsDeleted, ignoreQueryFilters: true).ToListAsync();
            if (!historys.Any()) throw new Exception($"未查到项目[{appKey}]的版本信息，请联系管理员！");
            if (!historys.Any(x => x.Version == version)) throw new Exception($"当前版号不存在[{version}]！");
            var historyLatest = historys.OrderByDescending(x => x.CreatedTime).First();
            // If the client already has the newest version, the update text is thrown as the
            // message. For example, with history 1.0 then 1.1, input 1.1 ends here with ok false,
            // while input 1.0 goes on.
            if (historyLatest.Version == version) throw new Exception(string.IsNullOrWhiteSpace(historyLatest.UpdateDetail) ? "更新内容为空!" : historyLatest.UpdateDetail);
            string filePath = "";
            var sysFile = await _sysFileRep.DetachedEntities.IgnoreQueryFilters().FirstOrDefaultAsync(a => a.Id == historyLatest.SysFileId && a.IsDeleted == false);
            if (sysFile != null)
            {
                var minioConfig = await _sysConfigService.GetMinioConfigInfo();
                // The URL is the configured FilePath prefix plus bucket, path and object name
                // joined by slashes: prefix "F/", bucket "b", path "p" and object "x.zip" give
                // "F/b/p/x.zip". A null config adds nothing in front, and a missing file leaves
                // downPath empty yet still reports success.
                filePath = minioConfig?.FilePath + sysFile.FileBucket + "/" + sysFile.FilePath + "/" + sysFile.FileObjectName;
            }
            // The newest entry's download counter rises by one and is written at once, before the
            // success fields are set.
            historyLatest.DownAount += 1;
            await _sysProjectSoftHistoryRep.UpdateNowAsync(historyLatest);
            result.Code = 200;
            result.Success = true;
            result.Message = "请求成功！";
            result.Data = new { ok = true, downPath = filePath };

        }
        catch (Exception ex)
        {
            result.Data = new { ok = false, downPath = ex.Message };
            result.Message = ex.Message;
        }

        return result;
    }

}
