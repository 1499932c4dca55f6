/*
 * Serves HTTP endpoints for language entries (name, type, meaning, remark): paged search, add,
 * delete, update, single fetch, a per-type lookup dictionary and an Excel import. Writes use the
 * repository's Now methods, so each call saves to the database before returning. The import reads
 * the uploaded sheet, takes column mapping rules from a rule table in a second database context,
 * turns each row into a syslanguageDto, then inserts all rows at once with newly generated ids. A
 * missing row on update or delete raises error D3005.
 */
using Furion.DatabaseAccessor;
using Furion.DatabaseAccessor.Extensions;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;
using Norlavo.SYS.Core.Service;
using Norlavo.SYS.Core.Util;
using Yitter.IdGenerator;
using MiniExcelLibs;
using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// (SysLanguage)表服务
    /// </summary>
    [ApiDescriptionSettings("自己的业务", Name = "syslanguage", Order = 100)]
    [Route("api/[Controller]")]
    public class syslanguageService : IsyslanguageService, IDynamicApiController, ITransient
    {
        /// <summary>
        /// Language rows in the master context; every endpoint reads or writes them here.
        /// </summary>
        private readonly IRepository<syslanguage, MasterDbContextLocator> _syslanguageRep;
        /// <summary>
        /// Lets ExcelUpload read the multipart form of the current request.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Import mapping rules in the Saas context; GetImportModels picks them by rule id.
        /// </summary>
        private readonly IRepository<WYSImportRuleDefine, SaasDbContextLocator> _wysImportRuleDefineRepository;
        public syslanguageService(IRepository<syslanguage, MasterDbContextLocator> syslanguageRep, IHttpContextAccessor httpContextAccessor, IRepository<WYSImportRuleDefine, SaasDbContextLocator> wysImportRuleDefineRepository)
        {
            _syslanguageRep = syslanguageRep;
            _httpContextAccessor = httpContextAccessor;
            _wysImportRuleDefineRepository = wysImportRuleDefineRepository;
        }

        /// <summary>
        /// 分页查询(SysLanguage)表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("page")]
        public async Task<PageResult<syslanguageOutput>> Page([FromQuery] syslanguageSearch input)
        {
            // Each filter applies only when its value is supplied; Name, Mean and Remark are
            // skipped when null or empty, but Type only when null, so an empty Type still filters
            // to rows whose Type is empty. All matches are exact, not partial.
            var syslanguages = await _syslanguageRep.DetachedEntities.Where(!string.IsNullOrEmpty(input.Name), u => u.Name == input.Name)
            .Where(input.Type != null, u => u.Type == input.Type)
            .Where(!string.IsNullOrEmpty(input.Mean), u => u.Mean == input.Mean)
            .Where(!string.IsNullOrEmpty(input.Remark), u => u.Remark == input.Remark)
            .OrderBy(PageInputOrder.OrderBuilder(input))
            .ProjectToType<syslanguageOutput>()
            .ToADPagedListAsync(input.PageNo, input.PageSize);
            return syslanguages;
        }

        /// <summary>
        /// 增加(SysLanguage)表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("add")]
        public async Task Add(AddsyslanguageInput input)
        {
            var syslanguage = input.Adapt<syslanguage>();
            await _syslanguageRep.InsertNowAsync(syslanguage);
        }

        /// <summary>
        /// 删除(SysLanguage)表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("delete")]
        public async Task Delete(DeletesyslanguageInput input)
        {
            var syslanguage = await _syslanguageRep.FirstOrDefaultAsync(u => u.Id == input.Id) ?? throw Oops.Oh(ErrorCode.D3005);
            await _syslanguageRep.DeleteNowAsync(syslanguage);   //真删除
        }

        /// <summary>
        /// 更新(SysLanguage)表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("edit")]
        public async Task Update(UpdatesyslanguageInput input)
        {
            // Counting rather than loading the row means no instance with this Id is tracked when
            // UpdateNowAsync attaches the entity built from the input.
            var isExist = await _syslanguageRep.CountAsync(u => u.Id == input.Id, false);
            if (isExist == 0)
                throw Oops.Oh(ErrorCode.D3005);

            var syslanguage = input.Adapt<syslanguage>();
            await _syslanguageRep.UpdateNowAsync(syslanguage, true);
        }

        /// <summary>
        /// 获取(SysLanguage)表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("detail")]
        public async Task<syslanguageOutput> Get(QueryesyslanguageInput input)
        {
            // An Id with no row gives no match and raises no error, unlike Delete and Update.
            return (await _syslanguageRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == input.Id)).Adapt<syslanguageOutput>();
        }

        /// <summary>
        /// 获取(SysLanguage)表列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("list")]
        public async Task<object> List(syslanguageInput input)
        {
            var list = await _syslanguageRep.DetachedEntities.Where(a => a.Type == input.Type).ProjectToType<syslanguageOutput>()
                .ToListAsync();
            // The result maps each lowercased Name to its Mean; TryAdd keeps the first row for a
            // key, so rows named "Save" and "save" give one entry "save" holding the Mean of
            // whichever came first in the query result.
            var dic = new Dictionary<string, string>();
            list.ForEach(item =>
            {
                var key = item.Name.ToLowerInvariant();
                var value = item.Mean;
                dic.TryAdd(key, value);
            });
            return dic;

        }
        /// <summary>
        /// Excel模糊导入SyslanguageType类型到(SysLanguage)表接口
        /// </summary>
        /// <param name="contractOrderType"></param>
        /// <returns></returns>
        [HttpPost("ExcelUpload")]
        public async Task ExcelUpload([FromQuery] int contractOrderType)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            var form = await request?.ReadFormAsync();
            var files = form.Files;
            // Only the first uploaded file in the form is imported.
            var file = files[0];

            // The form field "Id" picks the import rule set; an absent or non-numeric value
            // becomes 0, and then only rules whose WysImportRuleId is 0 are read.
            var id = long.TryParse(form["Id"].ToString(), out long rst) ? rst : 0;
            ISheet sheet = ExcelImportHelper.GetSheet(file.OpenReadStream(), file.FileName);
            await Import(id, sheet);
        }

        /// <summary>
        /// Converts the sheet with the chosen rule set and saves the resulting rows; ExcelUpload is
        /// its caller.
        /// </summary>
        private async Task Import(long id, ISheet sheet)
        {
            // Rows become import models first; only their SyslanguageDto parts are kept and
            // adapted to entities.
            var sysLanguageImportModels = GetImportModels(id, sheet);

            var syslanguageDtos = sysLanguageImportModels.Select(a => a.SyslanguageDto).ToList();
            var syslanguages = syslanguageDtos.Adapt<List<syslanguage>>();
            // Every entity gets a new id from YitIdHelper, replacing any Id the DTO carried, so
            // imported rows never keep ids from the sheet.
            syslanguages.ForEach(a => { a.Id = YitIdHelper.NextId(); });
            // All rows go in one InsertNowAsync call and are saved together before the method
            // returns.
            await _syslanguageRep.InsertNowAsync(syslanguages);
        }


        /// <summary>
        /// 获取导入模型
        /// </summary>
        /// <param name="id"></param>
        /// <param name="sheet"></param>
        /// <returns></returns>
        private List<SysLanguageImportModel> GetImportModels(long id, ISheet sheet)
        {
            // Only rule definitions for the chosen rule id with IsDeleted false are used.
            var wysImportRuleDefines = _wysImportRuleDefineRepository.DetachedEntities
            .Where(a => a.WysImportRuleId == id && a.IsDeleted == false)
            .ToList();
            // 生成excel读取类
            var excelSettingModel = new ExcelSettingModel(wysImportRuleDefines);

            // Each rule adds one (table, (field, description)) entry in the order the rules were
            // read, e.g. a rule for table syslanguage and field Name adds ("syslanguage", ("Name",
            // its FieldDesc)).
            var tableMapList = new List<(string, (string, string))>();
                      wysImportRuleDefines.ForEach(a =>
            {
                var table = a.SysTableName;
                var field = a.SysTableField;
                var fieldDesc = a.FieldDesc;
                tableMapList.Add((table, (field, fieldDesc)));
            });

            // The map is set before SheetToSetModels converts the sheet rows into
            // SysLanguageImportModel objects using excelSettingModel.
            excelSettingModel.TableMapList = tableMapList;
           var importModel = ExcelImportHelper.SheetToSetModels<SysLanguageImportModel>( sheet,excelSettingModel);
            return importModel;
        }
    }
}
