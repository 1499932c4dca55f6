/*
 * Serves create, read, update, delete and batch endpoints for the field definitions of import
 * rules, each stored as a WYSImportRuleDefine row. Every method goes through the one injected
 * repository: reads use DetachedEntities so nothing is tracked, and writes map input DTOs to
 * entities with Mapster before saving. Edit and delete first look the row up by Id and raise error
 * D1503 when it is absent. The batch endpoint sorts rows by RowStatus and applies them in update,
 * insert, delete order.
 */
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;
using Norlavo.SYS.Core.Util;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 导入文件导入规则字段定义服务接口实现
    /// </summary>
    [ApiDescriptionSettings("自己的业务", Name = "WYSImportRuleDefine", Order = 100)]
    [Route("api/[Controller]")]
    public class WYSImportRuleDefineService : IWYSImportRuleDefineService, IDynamicApiController, ITransient
    {
        /// <summary>
        /// Repository bound to the SaasDbContextLocator context and shared by every endpoint below.
        /// </summary>
        private readonly IRepository<WYSImportRuleDefine, SaasDbContextLocator> _wYSImportRuleDefineRep;

        public WYSImportRuleDefineService(
            IRepository<WYSImportRuleDefine, SaasDbContextLocator> wYSImportRuleDefineRep)
        {
            _wYSImportRuleDefineRep = wYSImportRuleDefineRep;
        }

        /// <summary>
        /// 查询导入规则定义分页列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("page")]
        public async Task<PageResult<WYSImportRuleDefineOutput>> Page([FromQuery] WYSImportRuleDefineSearch input)
        {
            // Each Where(condition, predicate) applies its filter only when the condition holds,
            // so null numbers and empty strings mean any value, while supplied values must match
            // exactly. Sorting comes from PageInputOrder.OrderBuilder with "Id" passed in.
            // Projection to the output type happens inside the query, before paging by PageNo and
            // PageSize.
            var pageResult = await _wYSImportRuleDefineRep.DetachedEntities.Where(input.WysImportRuleId != null, u => u.WysImportRuleId == input.WysImportRuleId)
                            .Where(!string.IsNullOrEmpty(input.FieldDesc), u => u.FieldDesc == input.FieldDesc)
                            .Where(input.StartPos != null, u => u.StartPos == input.StartPos)
                            .Where(input.EndPos != null, u => u.EndPos == input.EndPos)
                            .Where(!string.IsNullOrEmpty(input.SysTableName), u => u.SysTableName == input.SysTableName)
                            .Where(!string.IsNullOrEmpty(input.SysTableField), u => u.SysTableField == input.SysTableField)
                            .Where(input.FieldType != null, u => u.FieldType == input.FieldType)
                            .Where(!string.IsNullOrEmpty(input.DefaultValue), u => u.DefaultValue == input.DefaultValue)
                            .Where(!string.IsNullOrEmpty(input.IsKeyField), u => u.IsKeyField == input.IsKeyField)
                            .Where(!string.IsNullOrEmpty(input.Remark), u => u.Remark == input.Remark)
                            .Where(!string.IsNullOrEmpty(input.ExtendField), u => u.ExtendField == input.ExtendField)
                            .OrderBy(PageInputOrder.OrderBuilder(input, "Id", true))
                            .ProjectToType<WYSImportRuleDefineOutput>()
                            .ToADPagedListAsync(input.PageNo, input.PageSize);
            return pageResult;
        }

        /// <summary>
        /// 增加导入规则定义
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("add")]
        public async Task Add(AddWYSImportRuleDefineInput input)
        {
            var entity = input.Adapt<WYSImportRuleDefine>();
            await _wYSImportRuleDefineRep.InsertAsync(entity);
        }

        /// <summary>
        /// 删除导入规则定义
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("delete")]
        public async Task Delete(DeleteWYSImportRuleDefineInput input)
        {
            // The row is found by the Id inherited from BaseId; a missing row raises D1503 rather
            // than deleting nothing.
            var entity = await _wYSImportRuleDefineRep.FirstOrDefaultAsync(u => u.Id == input.Id) ?? throw Oops.Oh(ErrorCode.D1503);
            await _wYSImportRuleDefineRep.DeleteAsync(entity);
        }

        /// <summary>
        /// 编辑导入规则定义
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("edit")]
        public async Task Update(UpdateWYSImportRuleDefineInput input)
        {
            // Only counts matches instead of loading the entity, since the saved entity is built
            // fresh from the input below.
            var isExist = await _wYSImportRuleDefineRep.CountAsync(u => u.Id == input.Id, false);
            if (isExist == 0)
                throw Oops.Oh(ErrorCode.D1503);

            var entity = input.Adapt<WYSImportRuleDefine>();
            // With ignoreNullValues set, properties left null in the input keep their stored
            // values instead of being overwritten.
            await _wYSImportRuleDefineRep.UpdateAsync(entity, ignoreNullValues: true);
        }

        /// <summary>
        /// 批量处理
        /// </summary>
        /// <param name="rulelist"></param>
        /// <returns></returns>
        [HttpPost("bulledit")]
        public async Task BulkUpdate(List<UpdateWYSImportRuleDefineInput> rulelist)
        {
            // A null or empty batch is a no-op.
            if (rulelist == null || rulelist.Count < 1)
                return;

            // RowStatus splits the batch into updates, adds and deletes. Rows with any other status
            // are ignored.
            var updatelist = rulelist.Where(p=>p.RowStatus == (int)RowStatus.Edit).Adapt<List<WYSImportRuleDefine>>();
            var addlist = rulelist.Where(p => p.RowStatus == (int)RowStatus.Add).Adapt<List<WYSImportRuleDefine>>();
            var dellist = rulelist.Where(p => p.RowStatus == (int)RowStatus.Delete).Adapt<List<WYSImportRuleDefine>>();
 
            // Clearing the change tracker first lets the freshly mapped entities be attached by
            // key without clashing with instances this context already tracks; the Now variants
            // save at once.
            await _wYSImportRuleDefineRep.ChangeTrackerClear().UpdateNowAsync(updatelist);

            addlist.ForEach(item =>
            {
                // New rows get their Id from the Yitter generator here, so any Id sent with an Add
                // row is replaced.
                item.Id = YitIdHelper.NextId();
            });

            await _wYSImportRuleDefineRep.InsertNowAsync(addlist);

            // Cleared again so entities attached by the earlier calls don't clash with the mapped
            // delete rows; deletes run last, after updates and inserts are saved.
            await _wYSImportRuleDefineRep.ChangeTrackerClear().DeleteNowAsync(dellist);
        }

        /// <summary>
        /// 查询导入规则定义详情
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("detail")]
        public async Task<WYSImportRuleDefineOutput> Get(QueryeWYSImportRuleDefineInput input)
        {
            // Reads without tracking and maps the first row with the given Id to the output type.
            return (await _wYSImportRuleDefineRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == input.Id)).Adapt<WYSImportRuleDefineOutput>();
        }

        /// <summary>
        /// 查询导入规则定义列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("list")]
        public async Task<List<WYSImportRuleDefineOutput>> List(WYSImportRuleDefineInput input)
        {
            // Returns every definition of one import rule, with no other filter, no paging and no
            // set order.
            return await _wYSImportRuleDefineRep.DetachedEntities
                            .Where(u => u.WysImportRuleId == input.WysImportRuleId)
                            .ProjectToType<WYSImportRuleDefineOutput>()
                            .ToListAsync();
        }
    }
}
