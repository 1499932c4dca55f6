/*
 * Declares persistence for code-generation column configs (add, replace a generator's columns,
 * delete, detail, list, update) plus per-menu lookups.
 */
using Microsoft.AspNetCore.Mvc;

namespace Norlavo.SYS.Application
{
    public interface ICodeGenConfigService
    {
        Task Add(CodeGenConfig input);

        Task DelAndAddList(List<TableColumnOuput> tableColumnOuputList, SysCodeGen codeGenerate);

        Task Delete(long codeGenId);

        Task<SysCodeGenConfig> Detail([FromQuery] CodeGenConfig input);

        Task<List<CodeGenConfig>> List([FromQuery] CodeGenConfig input);

        Task Update(CodeInfo codeInfo);

        /// <summary>
        /// Synchronous, unlike the CRUD members, and keyed by menu id like GetStorageConfig.
        /// </summary>
        SysCodeInfo GenerateCodeInfo(long MenuId);

        BasicTableStorage GetStorageConfig(long MenuId);
    }
}
