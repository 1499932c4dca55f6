/*
 * Declares the low-code record contract: add, batch delete, paged query and update of SysLowCode
 * records, plus a synchronous contrast and a local run by id.
 */
using Furion.Extras.Norlavo.SYS.Entity;
using Furion.Extras.Norlavo.SYS.Service.LowCode.Dto;
using Microsoft.AspNetCore.Mvc;

namespace Furion.Extras.Norlavo.SYS.Service.LowCode
{
    public interface ILowCodeService
    {
        Task Add(AddLowCodeInput input);
        /// <summary>
        /// Takes a list, so one call can remove several records.
        /// </summary>
        Task Delete(List<DeleteLowCodeInput> inputs);
        Task<PageResult<SysLowCode>> QueryPageList([FromQuery] LowCodePageInput input);
        Task Update(UpdateLowCodeInput input);

        ContrasOutput Contrast(ContrastLowCode contrast);

        Task<bool> RunLocal(long id);
    }
}
