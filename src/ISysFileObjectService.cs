/*
 * Declares file-object record operations: paged search, add, get, update, list, delete and lookup
 * by business ids.
 */
using Microsoft.AspNetCore.Http;

namespace Norlavo.SYS.Application
{
    public interface ISysFileObjectService
    {
        Task<PageResult<SysFileObjectOutput>> Page(SysFileObjectSearch input);

        Task Add(AddSysFileObjectInput input);

        Task<SysFileObjectOutput> Get(QueryeSysFileObjectInput input);

        Task Update(UpdateSysFileObjectInput input);

        Task<List<SysFileObjectOutput>> List(SysFileObjectInput input);

        /// <summary>
        /// Accepts many ids at once and returns SysFileObjectInfoOutput, not the
        /// SysFileObjectOutput the other queries use.
        /// </summary>
        Task<List<SysFileObjectInfoOutput>> getFileListByBizIds(List<long> ids);

        Task Delete(DeleteSysFileObjectInput input);
    }
}
