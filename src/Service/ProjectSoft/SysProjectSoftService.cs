/*
 * Serves the HTTP endpoints for software-project records and their version history. Paging, saving
 * and deleting the main record are handed to the shared dynamic table service. This class also
 * keeps one history row per project and version in its own repository. Update checks the required
 * form fields, saves the main record, then inserts or updates the matching history row using the
 * id that save returned. The read endpoints look up the stored file records and build a download
 * URL from the MinIO config path, bucket, file path and object name.
 */
using Norlavo.SYS.Application.CodeGen;
using Norlavo.SYS.Application.Service.ProjectSoft.Dto;
using Norlavo.SYS.Application.Service.ProjectSoft.Input;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using System.Linq.Expressions;
using Norlavo.SYS.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Furion.DatabaseAccessor;
using System.Reflection.Metadata;
using static Norlavo.SYS.Application.Service.ProjectSoft.Input.SysProjectSoftHistoryInput;
using Mapster;
using Yitter.IdGenerator;
using static Norlavo.SYS.Application.Service.System.Config.Dto.ConfigModel;

namespace Norlavo.SYS.Application.Service.ProjectSoft;

/// <summary>
/// 动态表单服务 🧩
/// </summary>
[ApiDescriptionSettings("sysProjectSoft", Name = "动态表单服务", Order = 100)]
[Route("api/sysProjectSoft")]
public class SysProjectSoftService : ISysProjectSoftService, IDynamicApiController, ITransient
{
    private readonly IDynamicTableService _dyservice;
    private readonly IAuthService _authService;
    private readonly ICodeGenConfigService _codegen;
    private readonly IRepository<SysProjectSoft, MasterDbContextLocator> _sysProjectSoftRep;
    private readonly IRepository<SysProjectSoftHistory, MasterDbContextLocator> _sysProjectSoftHistoryRep;
    private readonly ISysConfigService _sysConfigService;
    private readonly IRepository<SysFile> _sysFileRep;

    /// <summary>
    /// 动态表格服务
    /// </summary>
    /// <param name="dyservice"></param>
    public SysProjectSoftService(IDynamicTableService dyservice,
        ICodeGenConfigService codegen,
        AuthService authService,
        IRepository<SysProjectSoft, MasterDbContextLocator> sysProjectSoftRep,
        IRepository<SysProjectSoftHistory, MasterDbContextLocator> sysProjectSoftHistoryRep,
        ISysConfigService sysConfigService,
        IRepository<SysFile> sysFileRep)
    {
        _dyservice = dyservice;
        _codegen= codegen;
        _authService = authService;
        _sysProjectSoftRep = sysProjectSoftRep;
        _sysProjectSoftHistoryRep = sysProjectSoftHistoryRep;
        _sysConfigService = sysConfigService;
        _sysFileRep = sysFileRep;
    }


    /// <summary>
    /// 分页查询动态表单 🔖
    /// </summary>
    /// <returns></returns>
    [HttpPost("page")]
    public async Task<PageResult> Page(SassPageInput input)
    {
        return await _dyservice.Page(input);
    }

    /// <summary>
    /// 查询软件版本历史记录 🔖
    /// </summary>
    /// <returns></returns>
    [HttpPost("pageHistory")]
    public async Task<dynamic> PageHistory(SysProjectSoftHistoryInput input)
    {
        // Loads history rows for one project only, skipping soft-deleted ones, newest first, and
        // pages them by PageNo and PageSize.
        var queryDatas =await _sysProjectSoftHistoryRep.DetachedEntities
            .Where(a=>a.SysProjectSoftId==input.SysProjectSoftId)
            .Where(a=>a.IsDeleted==false)
            .OrderByDescending(a=>a.CreatedTime)
            .ProjectToType<SysProjectSoftHistoryDto>()
            .ToADPagedListAsync(input.PageNo, input.PageSize);

        //取文件相关信息
        var sysFileIds=queryDatas.Rows.Select(x => x.SysFileId).Where(q=>q>0).ToList();
        // Fetches every file on the page in one query rather than one per row. Soft-deleted files
        // are excluded, so rows pointing at them end up with an empty URL.
        var sysFiles=await _sysFileRep.DetachedEntities.Where(a=> sysFileIds.Contains(a.Id) && a.IsDeleted==false).ToListAsync();
        // Reads the MinIO config only when at least one file was found. If none were found, every
        // row gets an empty URL and the config is never needed.
        MINIO_CONFIG minioConfig=sysFiles.Any() ? await _sysConfigService.GetMinioConfigInfo() : null;
        foreach(var item in queryDatas.Rows)
        {
            if (!item.SysFileId.HasValue || item.SysFileId.Value <= 0) continue;
            var sysFile=sysFiles.FirstOrDefault(a=>a.Id==item.SysFileId);
            // Worked example: FilePath "P/", bucket "soft", path "pkg" and object "a.zip" give
            // "P/soft/pkg/a.zip". A null config adds an empty prefix, because C# treats a null
            // string as empty when concatenating.
            item.SysFileUrl=sysFile == null? "" : minioConfig?.FilePath+ sysFile.FileBucket+"/"+ sysFile.FilePath+"/" + sysFile.FileObjectName;
        }

       return queryDatas;
    }

    /// <summary>
    /// 更新动态表单 🔖
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("up")]
    public async Task<XnRestfulResult<string>> Update(DynamicTableInput input)
    {
        // The required fields are checked in order, and the first missing one returns a failure
        // before anything is saved.
        var version = input.data.vGet("version");
        if (string.IsNullOrWhiteSpace(version))
            return new XnRestfulResult<string>
            {
                Success = false,
                Message = "版本号必填！",
            }; 

        var updateDetail = input.data.vGet("updateDetail");
        if (string.IsNullOrWhiteSpace(updateDetail))
            return new XnRestfulResult<string>
            {
                Success = false,
                Message = "更新内容必填！",
            };

        var type = input.data.vGet("type");
        // The type must parse as an integer; here it is only validated, not stored by this method.
        if (string.IsNullOrWhiteSpace(type) || !int.TryParse(type, out int typeInt))
            return new XnRestfulResult<string>
            {
                Success = false,
                Message = "软件类型必填且格式需正确！",
            };

        var sysFileId = input.data.vGet("sysFileId");
        if (string.IsNullOrWhiteSpace(sysFileId))
            return new XnRestfulResult<string>
            {
                Success = false,
                Message = "文件路径Id必填！",
            };

        var id = input.data.vGet("id");
        XnRestfulResult<string>  ret =new XnRestfulResult<string>();
        // A non-blank id means an existing record to update; without one, a new record is added.
        if (!string.IsNullOrWhiteSpace(id))
        {
            ret = await _dyservice.Update(input);
        }
        else
        {
            ret = await _dyservice.Add(input);
        }

        // If saving the main record fails, no history row is written.
        if(!ret.Success) return ret;

        var remark= input.data.vGet("remark");
        // The dynamic service's result Data carries the saved record's id, which links the history
        // row to it.
        var sysProjectSoftId = Convert.ToInt64(ret.Data);

        //版本号有前置校验是否重复检测了
        var historyFist=await _sysProjectSoftHistoryRep.DetachedEntities.FirstOrDefaultAsync(x=>x.SysProjectSoftId== sysProjectSoftId && x.Version==version && !x.IsDeleted);

        var now=DateTime.Now;
        if (historyFist != null)
        {
            //更新
            historyFist.UpdatedTime=now;
            historyFist.UpdatedUserId=CurrentUserInfo.UserId;
            historyFist.UpdatedUserName=CurrentUserInfo.Name;
        }
        else
        {
            // 新增
            historyFist = new SysProjectSoftHistory(){
                SysProjectSoftId = sysProjectSoftId,
                DownAount=0,
                CreatedTime=now,
                CreatedUserId =CurrentUserInfo.UserId,
                CreatedUserName=CurrentUserInfo.Name,
            };
        }

        // These fields are set for both the existing row and the new one.
        historyFist.Version=version;
        historyFist.UpdateDetail=updateDetail;
        historyFist.SysFileId=Convert.ToInt64(sysFileId);
        historyFist.Remark=remark;

        // Id greater than 0 marks a row loaded from the database. A new row gets an id from
        // YitIdHelper just before it is inserted, and both paths write straight away.
        if(historyFist.Id>0)
            await _sysProjectSoftHistoryRep.UpdateNowAsync(historyFist);
        else
        {
            historyFist.Id=YitIdHelper.NextId();
            await _sysProjectSoftHistoryRep.InsertNowAsync(historyFist);
        }

        return ret;
    }

    /// <summary>
    /// 查询详情 🔖
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("detail")]
    public async Task<XnRestfulResult<SysProjectSoftDto>> Get(DetailDynamicTableInput input)
    {
        // Soft-deleted projects count as not found, and the null check below covers a missing
        // record.
        var soft=await _sysProjectSoftRep.FirstOrDefaultAsync(x => x.Id == input.Id && !x.IsDeleted);
        var softDto=soft.Adapt<SysProjectSoftDto>();
        if(softDto==null)
            return new XnRestfulResult<SysProjectSoftDto>
            {
                Success=false,
                Message="未查到数据！"
            };

        // The history row used is the one whose version matches the project's current version, so
        // the file and update detail shown belong to that version.
        var history=await _sysProjectSoftHistoryRep.FirstOrDefaultAsync(x=>x.SysProjectSoftId==input.Id &&
        x.Version==softDto.Version
        && !x.IsDeleted);
        
        string url="";
        // A null history or a null file id makes this comparison false, so the URL stays empty.
        if(history?.SysFileId>0)
        {
            var sysFile=await _sysFileRep.DetachedEntities.FirstOrDefaultAsync(a=>a.Id==history.SysFileId && a.IsDeleted==false);
            if(sysFile!=null)
            {
                var minioConfig=await _sysConfigService.GetMinioConfigInfo();
                // The URL is built the same way as in PageHistory.
                url=minioConfig?.FilePath+ sysFile.FileBucket+"/"+ sysFile.FilePath+"/" + sysFile.FileObjectName;
            }
        }

        // When no history row matches the current version, the file id and update detail are null.
        softDto.SysFileId=history?.SysFileId;
        softDto.SysFileUrl=url;
        softDto.UpdateDetail=history?.UpdateDetail;

        return new XnRestfulResult<SysProjectSoftDto>
        {
            Success=true,
            Data=softDto
        };
    }

    /// <summary>
    /// 删除动态表单 🔖
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("delete")]
    public async Task<XnRestfulResult<long>> Delete(DeleteDynamicTableInput input)
    {
        // Only the main record is deleted here; its history rows are not touched by this method.
        return await _dyservice.Delete(input);
    }

    /// <summary>
    /// 删除版本历史
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("deleteHistory")]
    public async Task<XnRestfulResult<long>> DeleteHistory(DeleteDynamicTableInput input)
    {
        // A missing or already soft-deleted row returns a failure, so deleting the same row twice
        // is refused.
        var history=await _sysProjectSoftHistoryRep.FirstOrDefaultAsync(x=>x.Id==input.Id && !x.IsDeleted);
        if(history==null)
            return new XnRestfulResult<long>
            {
                Success=false,
                Message="记录不存在，无法重复删除！"
            };

        // Writes the deletion straight away instead of waiting for a later save.
        await _sysProjectSoftHistoryRep.DeleteNowAsync(history);

        return new XnRestfulResult<long>
        {
            Success=true,
            Data=history?.Id ?? 0,
            Message="删除成功"
        };
    }

}
