/*
 * Declares the software-release service: Page and PageHistory return pages, and Update, Get,
 * Delete and DeleteHistory take dynamic-table inputs and return XnRestfulResult wrappers carrying
 * a string, a SysProjectSoftDto or a long.
 */
using Norlavo.SYS.Application.Service.ProjectSoft.Dto;
using Norlavo.SYS.Application.Service.ProjectSoft.Input;

namespace Norlavo.SYS.Application.Service.ProjectSoft;

/// <summary>
/// 软件发布服务
/// </summary>
public interface ISysProjectSoftService
{
    Task<PageResult> Page(SassPageInput input);

    Task<dynamic> PageHistory(SysProjectSoftHistoryInput input);

    Task<XnRestfulResult<string>> Update(DynamicTableInput input);

    Task<XnRestfulResult<SysProjectSoftDto>> Get(DetailDynamicTableInput input);

    Task<XnRestfulResult<long>> Delete(DeleteDynamicTableInput input);

    Task<XnRestfulResult<long>> DeleteHistory(DeleteDynamicTableInput input);
}
