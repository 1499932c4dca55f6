/*
 * Exposes import rules as an HTTP API for paging, adding, editing, deleting and reading them, with
 * an optional attached file per rule. Each attachment is a SysFileObject row that ties a rule's Id
 * to a SysFile Id under the import-rule attachment object type. Page and Update work across both
 * repositories: Page fills each result row's file Id and original file name from these links.
 * Update inserts or updates the rule and then creates, replaces or removes its link. Delete
 * removes both the rule and its link.
 */
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 导入规则
    /// </summary>
    [ApiDescriptionSettings("自己的业务", Name = "WYSImportRule", Order = 100)]
    [Route("api/[Controller]")]
    public class WYSImportRuleService : IWYSImportRuleService, IDynamicApiController, ITransient
    {
        /// <summary>
        /// The rule repository is bound to SaasDbContextLocator, while the two file repositories
        /// use the default context.
        /// </summary>
        private readonly IRepository<WYSImportRule,SaasDbContextLocator> _wYSImportRuleRep;
        private readonly IRepository<SysFileObject> _sysFileObject;
        private readonly IRepository<SysFile> _sysFile;

        public WYSImportRuleService( IRepository<WYSImportRule, SaasDbContextLocator> wYSImportRuleRep, IRepository<SysFileObject> sysFileObject, IRepository<SysFile> sysFile)
        {
            _wYSImportRuleRep = wYSImportRuleRep;
            _sysFileObject = sysFileObject;
            _sysFile = sysFile;
        }

        [HttpPost("page")]
        public async Task<PageResult<WYSImportRuleOutput>> Page(WYSImportRuleSearch input)
        {
            // Each Where only applies when its search field is set, and it then matches by exact
            // equality, so empty strings and nulls add no filter. The page is ordered by
            // PageInputOrder and then cut by PageNo and PageSize.
            var entity = await _wYSImportRuleRep.DetachedEntities
               .Where(!string.IsNullOrEmpty(input.TemplateName), u => u.TemplateName == input.TemplateName)
               .Where(input.FileType != null, u => u.FileType == input.FileType)
                .Where(input.InfomationType != null, u => u.InfomationType == input.InfomationType)
                .Where(!string.IsNullOrEmpty(input.SplitChar), u => u.SplitChar == input.SplitChar)
                .Where(!string.IsNullOrEmpty(input.Remark), u => u.Remark == input.Remark)
                .Where(!string.IsNullOrEmpty(input.ExtendField), u => u.ExtendField == input.ExtendField)
               .OrderBy(PageInputOrder.OrderBuilder<WYSImportRuleSearch>(input))
                .ProjectToType<WYSImportRuleOutput>()
                .ToADPagedListAsync(input.PageNo, input.PageSize);
            // Only the current page's Ids are collected, so the attachment lookup stays limited to
            // rows being returned.
            var idslist = entity.Rows.Select(p => p.Id).ToList();
            // This query is only composed here and runs later. It joins the links to their files
            // and keeps only links of this page's rules that have the import-rule attachment type.
            var sysFileObject = from p in _sysFileObject.AsQueryable()
                                join d in _sysFile.AsQueryable() on p.SysFileId equals d.Id
                                where idslist.Contains(p.ObjectId) && p.ObjectType == FileObjectType.导入规则附件.GetHashCode()
                                select new WYSImportRuleFileNameOutput
                                {
                                    FileId = p.SysFileId,
                                    ObjectId = p.ObjectId,
                                    FileName = d.FileOriginName
                                };
            entity.Rows.ToList().ForEach(item =>
            {
                // Each call re-runs the composed query for one rule and takes the first match. A
                // page of 10 rows therefore makes 10 lookups.
                var sysFile = sysFileObject.FirstOrDefault(p => p.ObjectId == item.Id);
                // A rule with no link gets FileId 0 and an empty FileName.
                item.FileId = sysFile != null ? sysFile.FileId : 0;
                item.FileName = sysFile != null ? sysFile.FileName : "";
            });
            return entity;
        }

        [HttpPost("add")]
        public async Task Add(AddWYSImportRuleInput input)
        {
            var wYSImportRule = input.Adapt<WYSImportRule>();
            await _wYSImportRuleRep.InsertAsync(wYSImportRule);
        }

        [HttpPost("delete")]
        public async Task Delete(DeleteWYSImportRuleInput input)
        {
            foreach (var item in input.Ids)
            {
                // An id with no matching rule is skipped; the rest of the batch goes on.
                var wYSImportRule = await _wYSImportRuleRep.FirstOrDefaultAsync(u => u.Id == item);
                if (wYSImportRule != null)
                    await _wYSImportRuleRep.DeleteAsync(wYSImportRule);
                // The link is looked up whether or not a rule was found for this Id, and only its
                // first matching link is removed. The SysFile record it pointed to is left in
                // place.
                var sysFileObject = await _sysFileObject.FirstOrDefaultAsync(u => u.ObjectId == item && u.ObjectType == FileObjectType.导入规则附件.GetHashCode());
                if (sysFileObject != null)
                {
                    await _sysFileObject.DeleteAsync(sysFileObject);
                }
            }
        }

        [HttpPost("edit")]
        public async Task Update(UpdateWYSImportRuleInput input)
        {
            var wYSImportRule = input.Adapt<WYSImportRule>();
            // ObjectType is set once here, so both the insert and update branches build a link of
            // the attachment type.
            SysFileObject sysObjectFile = new SysFileObject();
            sysObjectFile.ObjectType = FileObjectType.导入规则附件.GetHashCode();
            // An Id of 0 means a new rule. Any other Id must already exist.
            if (input.Id == 0)
            {
                // InsertNowAsync saves at once, and the link below then reads wYSImportRule.Id for
                // its ObjectId.
                await _wYSImportRuleRep.InsertNowAsync(wYSImportRule);
                // A FileId of 0 means no attachment, so no link is created.
                if (input.FileId != 0)
                {
                    sysObjectFile.ObjectType = FileObjectType.导入规则附件.GetHashCode();
                    sysObjectFile.ObjectId = wYSImportRule.Id;
                    sysObjectFile.SysFileId = input.FileId;
                    await _sysFileObject.InsertAsync(sysObjectFile);
                }

            }
            else
            {
                var isExist = await _wYSImportRuleRep.CountAsync(u => u.Id == input.Id, false, false);
                // Editing an Id that matches no rule fails with D3000 before anything is written.
                if (isExist == 0) throw Oops.Oh(ErrorCode.D3000);
                // With ignoreNullValues, properties left null in the input keep their stored
                // values instead of being cleared.
                await _wYSImportRuleRep.UpdateAsync(wYSImportRule, ignoreNullValues: true);
                if (input.FileId != 0)
                {
                    // The link gets a fresh Id; the old link is
                    // deleted first so re-linking the same file keeps the relationship one to one.
                    sysObjectFile.Id = Yitter.IdGenerator.YitIdHelper.NextId();
                    sysObjectFile.ObjectId = input.Id;
                    sysObjectFile.SysFileId = input.FileId;
                    var sysFileObject = await _sysFileObject.FirstOrDefaultAsync(u => u.ObjectId == input.Id && u.ObjectType == FileObjectType.导入规则附件.GetHashCode());
                    if (sysFileObject != null)
                    {
                        await _sysFileObject.DeleteAsync(sysFileObject);
                    }
                    await _sysFileObject.InsertAsync(sysObjectFile);
                }
                else
                {
                    // Sending FileId 0 on an edit detaches the current file by deleting the rule's
                    // link.
                    var sysFileObject = await _sysFileObject.FirstOrDefaultAsync(u => u.ObjectId == input.Id && u.ObjectType == FileObjectType.导入规则附件.GetHashCode());
                    if (sysFileObject != null)
                    {
                        await _sysFileObject.DeleteAsync(sysFileObject);
                    }
                }
            }
            
        }

        [HttpGet("detail")]
        public async Task<WYSImportRuleOutput> Get([FromQuery] QueryeWYSImportRuleInput input)
        {
            // A single rule is fetched by Id without tracking. FileId and FileName are not filled
            // here, unlike in Page.
            return (await _wYSImportRuleRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == input.Id)).Adapt<WYSImportRuleOutput>();
        }

        [HttpGet("list")]
        public async Task<List<WYSImportRuleOutput>> List([FromQuery] WYSImportRuleInput input)
        {
            // Every rule is returned unpaged and unfiltered, without attachment fields.
            return await _wYSImportRuleRep.DetachedEntities.ProjectToType<WYSImportRuleOutput>().ToListAsync();
        }
    }
}
