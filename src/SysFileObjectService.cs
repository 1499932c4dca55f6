/*
 * Serves HTTP endpoints for links between business objects and stored files: paged search, file
 * paths by business id, add, delete, update, single fetch and full list. Query endpoints read
 * detached entities, so nothing they return is tracked. Writes build a new SysFileObject from the
 * input with Mapster; update and delete first confirm the row exists and otherwise raise error
 * D3005. Path lookup joins the links to the file table from a second repository.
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
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Service;
using Norlavo.SYS.Core.Util;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 单据附件业务表服务
    /// </summary>
    [ApiDescriptionSettings("自己的业务", Name = "SysFileObject", Order = 100)]
    [Route("api/[Controller]")]
    public class SysFileObjectService : ISysFileObjectService, IDynamicApiController, ITransient
    {
        /// <summary>
        /// Link rows in the master database context; every endpoint goes through it.
        /// </summary>
        private readonly IRepository<SysFileObject, MasterDbContextLocator> _sysFileObjectRep;
        /// <summary>
        /// File records, used only to resolve paths in getFileListByBizIds.
        /// </summary>
        private readonly IRepository<SysFile> _sysFileInfoRep;
        public SysFileObjectService(IRepository<SysFileObject, MasterDbContextLocator> sysFileObjectRep, IRepository<SysFile> sysFileRep)
        {
            _sysFileObjectRep = sysFileObjectRep;
            this._sysFileInfoRep = sysFileRep;
        }

        /// <summary>
        /// 分页查询单据附件业务表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpGet("page")]
        public async Task<PageResult<SysFileObjectOutput>> Page([FromQuery] SysFileObjectSearch input)
        {
            // Each Where takes a condition first and adds its filter only when that search value
            // was supplied; rows are projected to SysFileObjectOutput in the query, then paged by
            // PageNo and PageSize.
            var sysFileObjects = await _sysFileObjectRep.DetachedEntities.Where(input.ObjectType.HasValue, u => u.ObjectType == input.ObjectType)
            .Where(input.ObjectId.HasValue, u => u.ObjectId == input.ObjectId)
            .OrderBy(PageInputOrder.OrderBuilder(input))
            .ProjectToType<SysFileObjectOutput>()
            .ToADPagedListAsync(input.PageNo, input.PageSize);
            return sysFileObjects;
        }
        /// <summary>
        /// 通过业务id得到文件列表
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [HttpGet("getFileListByBizIds")]
        public async Task<List<SysFileObjectInfoOutput>> getFileListByBizIds(List<long> ids)
        {
            // The join matches SysFileId against the file Id, and the ids filter is applied to
            // ObjectId after the join.
            List<SysFileObjectInfoOutput> data = await _sysFileObjectRep.DetachedEntities
                .Join(_sysFileInfoRep.DetachedEntities,
                    a => a.SysFileId,
                    b => b.Id,
                    (a, b) => new SysFileObjectInfoOutput() { ObjectId = a.ObjectId, Path = Path.Combine(b.FilePath, b.FileObjectName) })
                .Where(p => ids.Contains(p.ObjectId))
                .ToListAsync();
            // A link with several files yields one entry per file, and an id with no link is
            // simply absent; Path.Combine of FilePath "files" and FileObjectName "a.pdf" gives
            // "files/a.pdf" with the platform's separator.
            return data;
        }
        /// <summary>
        /// 增加单据附件业务表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("add")]
        public async Task Add(AddSysFileObjectInput input)
        {
            // InsertAsync only adds the new entity to the context; the row is written when the
            // context's changes are saved.
            var sysFileObject = input.Adapt<SysFileObject>();
            await _sysFileObjectRep.InsertAsync(sysFileObject);
        }

        /// <summary>
        /// 删除单据附件业务表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("delete")]
        public async Task Delete(DeleteSysFileObjectInput input)
        {
            var sysFileObject = await _sysFileObjectRep.FirstOrDefaultAsync(u => u.Id == input.Id) ?? throw Oops.Oh(ErrorCode.D3005);
            // Removes the row outright; a missing row is refused as not found.
            await _sysFileObjectRep.DeleteAsync(sysFileObject);   //真删除
        }

        /// <summary>
        /// 更新单据附件业务表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("edit")]
        public async Task Update(UpdateSysFileObjectInput input)
        {
            // Counting rather than loading the row means no instance with this Id is tracked when
            // the entity built from the input is attached for update.
            var isExist = await _sysFileObjectRep.CountAsync(u => u.Id == input.Id, false);
            if (isExist == 0)
                throw Oops.Oh(ErrorCode.D3005);

            // The entity comes from the input alone, not the stored row, so ObjectType and
            // ObjectId are taken from the request.
            var sysFileObject = input.Adapt<SysFileObject>();
            await _sysFileObjectRep.UpdateAsync(sysFileObject, true);
        }

        /// <summary>
        /// 获取单据附件业务表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpGet("detail")]
        public async Task<SysFileObjectOutput> Get([FromQuery] QueryeSysFileObjectInput input)
        {
            // An unknown Id gives no match and raises no error, unlike Delete and Update.
            return (await _sysFileObjectRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == input.Id)).Adapt<SysFileObjectOutput>();
        }

        /// <summary>
        /// 获取单据附件业务表列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpGet("list")]
        public async Task<List<SysFileObjectOutput>> List([FromQuery] SysFileObjectInput input)
        {
            // Projects every link row to SysFileObjectOutput in the database query, without
            // paging.
            return await _sysFileObjectRep.DetachedEntities.ProjectToType<SysFileObjectOutput>()
                .ToListAsync();
        }
    }
}
