/*
 * Exposes anonymous read endpoints. The only one shown returns dictionary entries for a dictionary
 * type code. It passes the code straight to the dictionary type service and returns that service's
 * list unchanged.
 */
using Furion.DatabaseAccessor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.Common.BasicService
{
    /// <summary>
    /// 公开接口
    /// </summary>
    [AllowAnonymous]
    [ApiDescriptionSettings(new[] { "公开接口" }, Name = "PublicApi", Order = 100)]
    [Route("api")]
    public class PublicService : ITransient, IPrivateDependency, IDynamicApiController
    {
        private readonly ISysDictDataService _sysDictDataService;
        private readonly ISysDictTypeService _sysDictTypeService;
        private readonly IRepository<SysCodeGen> _sysCodeGenRep;

        public PublicService(
            ISysDictDataService sysDictDataService,
            ISysDictTypeService sysDictTypeService,
            IRepository<SysCodeGen> sysCodeGenRep)
        {
            _sysDictTypeService = sysDictTypeService;
            _sysDictDataService = sysDictDataService;
            _sysCodeGenRep = sysCodeGenRep;
        }


        /// <summary>
        /// 获取语言种类
        /// </summary>
        /// <returns></returns>
        [HttpGet("getlanguage")]
        [AllowAnonymous]
        public async Task<List<SysDictData>> GetLanguage(string code = "LanguageType")
        {
            // With no code supplied, it looks up the "LanguageType" dictionary. Any other code
            // returns that dictionary's entries through the same anonymous endpoint.
            var dy = await _sysDictTypeService.GetSysDicDataLists(code);
            return dy;
        }

    }
}
