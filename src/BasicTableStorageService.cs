/*
 * Manages stored inbound and outbound document definitions over HTTP: paged listing, creation,
 * soft deletion, editing of the extension field, and single-record lookup, plus the DTOs used
 * around them. Add inserts the record. When the record points at a template table, Add also
 * creates a button menu, its role and warehouse links, a code-generator row and column
 * configuration copied from the master database, then clears the login cache. The storage row,
 * menu, code-generator row and warehouse link all share one generated Id. Delete relies on that
 * shared Id to soft-delete the matching code-gen and menu rows.
 */
using Furion;
using Furion.DatabaseAccessor;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Newtonsoft.Json;
using System.Data;
using System.Dynamic;
using System.Reflection;
using System.Security.Policy;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Util;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 基础表存储服务
    /// </summary>
    [ApiDescriptionSettings("Basic", Name = "BasicTableStorage", Order = 100)]
    [Route("api/[Controller]")]
    public class BasicTableStorageService : IBasicTableStorageService, IDynamicApiController, ITransient
    {
        /// <summary>
        /// Menu repository; Add and Delete also use it to run raw SQL against sys_code_gen,
        /// sys_code_gen_config, sys_warehouse_menu and sys_menu.
        /// </summary>
        private readonly IRepository<SysMenu> _sysMenuRep;
        /// <summary>
        /// Storage repository bound to SaasDbContextLocator, so its queries go to the context that
        /// locator selects rather than the default one used by the other repositories.
        /// </summary>
        private readonly IRepository<BasicTableStorage, SaasDbContextLocator> _basicTableStorageRep;
        private readonly IRepository<SysRoleMenu> _sysRoleMenuRep;
        /// <summary>
        /// Used only in Add, to find the current user's tenant record.
        /// </summary>
        private readonly ISysTenantService _sysTenantService;
        /// <summary>
        /// All four dependencies arrive by constructor injection; the class holds no other state,
        /// so each call works only from its input and the current user.
        /// </summary>
        public BasicTableStorageService
        (
            IRepository<SysMenu> sysMenuRep,
            IRepository<SysRoleMenu> sysRoleMenuRep,
            IRepository<BasicTableStorage, SaasDbContextLocator> basicTableStorageRep,
            ISysTenantService sysTenantService
        )
        {
            _sysMenuRep = sysMenuRep;
            _sysRoleMenuRep = sysRoleMenuRep;
            _basicTableStorageRep = basicTableStorageRep;
            _sysTenantService = sysTenantService;
        }

        /// <summary>
        /// 获取基础表储存分页列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("page")]
        public async Task<PageResult<BasicTableStorage>> Page(PageInputBase input)
        {
            // Rows flagged deleted are dropped first, then Search applies the filters carried by
            // input, and ToADPagedList cuts out page PageNo of size PageSize from the untracked
            // query.
            var query = _basicTableStorageRep.DetachedEntities.Where(u => u.IsDeleted != true).Search(input).ToADPagedList(input.PageNo, input.PageSize);
            return query;
        }
        /// <summary>
        /// 创建
        /// </summary>
        /// <returns></returns>
        [HttpPost("add")]
        public async Task<XnRestfulResult<long>> Add(BasicTableStorage input)
        {
            // Rejects a duplicate when a live row has the same Name, or, only when TableId is
            // positive, the same TableId. Example: Name "A" with TableId 0 checks the name alone;
            // TableId 5 is also blocked by any live row already using TableId 5.
            var isExist = await _basicTableStorageRep.DetachedEntities.CountAsync(u => (u.Name == input.Name || (input.TableId > 0 && u.TableId == input.TableId)) && !u.IsDeleted);
            if (isExist > 0)
                throw Oops.Oh("名称已存在或者前置单据已使用，请勿重复创建");
            // Every failure below, including ones raised after earlier inserts already ran, comes
            // back as a friendly exception whose message is "操作失败：" plus the original message.
            try
            {
                 
                
                // Adapt maps the input onto a new BasicTableStorage instance, so setting Id below
                // changes only this copy and not the caller's object.
                var tableInfo = input.Adapt<BasicTableStorage>();
                // This one id is reused as the menu Id, the code-generator Id and MenuId, the
                // warehouse-menu Id, the role-menu's menu id, and the base for the sql4 column
                // ids.
                tableInfo.Id = YitIdHelper.NextId();
              
                // Saved at once so the storage row exists before any dependent rows are written.
                await _basicTableStorageRep.InsertNowAsync(tableInfo);
                // The tenant is picked from the tenant service's Page result by matching Id to
                // CurrentUserInfo.TenantId.
                var curtenant =_sysTenantService.Page().FirstOrDefault(p=>p.Id==CurrentUserInfo.TenantId);
                // Public tenants map to DbSet:PublicDb; any other tenant gets DbSet:SaaSPrefix
                // followed by its ShortCode. For example, prefix "P" and ShortCode "X" give "PX".
                var dbName = curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : (App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode);
             
                // The master database name qualifies the source table in sql2 and sql4, so those
                // statements copy column configuration across databases.
                string MasterDBName = App.Configuration["DbSet:MasterDb"];
                // Without a positive TableId only the storage row is saved, and the method returns
                // its Id.
                if (tableInfo.TableId > 0)
                {
                    #region 保存菜单列表
                   // The parent menu id depends on Direction: 1 and 2 each select a fixed parent,
                   // and any other value gives 0. Router and Component below treat every value
                   // other than 1 as outbound.
                   var pid = tableInfo.Direction == 1 ? 392892557893957 : (tableInfo.Direction == 2) ? 380888642199877  : 0;
                    // Router joins the direction path and TableId, so Direction 1 with TableId 42
                    // gives "/InStorage42". Code is "S_" plus the shared Id. Application falls
                    // back to "main" when DbSet:MenuApp is not configured.
                    var menu = new SysMenu
                    {
                        Type = MenuType.Btn,
                        Pids = await CreateNewPids(pid),
                        Status = CommonStatus.ENABLE,
                        Router = (tableInfo.Direction == 1 ? "/InStorage" : "/OutStorage") + tableInfo.TableId,
                        OpenType = MenuOpenType.Inner,
                        Component = tableInfo.Direction == 1 ? "InStorage/dyInStorage/index" : "OutStorage/dyOutStorage/index",
                        Weight = MenuWeight.Micro,
                        Visible = "Y",
                        Icon = "appstore",
                        Id = tableInfo.Id,
                        Name = tableInfo.Name,
                        Code = "S_" + tableInfo.Id,
                        Application = App.Configuration["DbSet:MenuApp"] ?? "main",
                        Pid = pid,
                        Sort = 100,
                        TenantId = CurrentUserInfo.TenantId
                    };
                    await menu.InsertAsync();

                    // This link row has Ck_id 0. sql3 later writes a second link for the same menu
                    // that carries the actual StorageId.
                    var wh_menu = new Sys_Warehouse_Menu
                    {
                        Ck_id = 0,
                        Menu_id = menu.Id,
                    };
                    await wh_menu.InsertAsync();
                    //自动加保存角色
                    var rolemenu = new SysRoleMenu
                    {
                        SysRoleId = CurrentUserInfo.TenantId,
                        SysMenuId = tableInfo.Id,
                    };
                    // The role id is set to the current tenant id, so the menu is granted to the
                    // role whose id equals that tenant id.
                    await _sysRoleMenuRep.InsertAsync(rolemenu);
                    #endregion

                    #region 保存代码生成器及参数列表
          
                    // Builds one sys_code_gen row whose Id and MenuId are both the shared Id.
                    // Direction selects the table prefix, main table, SubItem JSON listing the
                    // detail and label child tables, the detail table and its key column. Only
                    // @userName and @busName are parameters; the remaining values are concatenated
                    // in. The trailing flags switch import and print off, and excel, add, edit,
                    // delete and audit on.
                    var sql1 = @"INSERT INTO `sys_code_gen`(`Id`, `AuthorName`, `TablePrefix`, `GenerateType`, `DatabaseName`, `TableName`, `NameSpace`, `BusName`, `MenuApplication`, `MenuPid`, `LowCodeId`, `CreatedTime`, `CreatedUserId`, `CreatedUserName`,  `IsDeleted`, `MenuId`, `SubItem`, `DetailTableName`, `DetailKey`, `TenantId`,IsOpenImport,IsOpenExcel,IsOpenAdd,IsOpenPrint,IsOpenEdit,IsOpenDelete,IsOpenAudit) VALUES (" + @tableInfo.Id + ", @userName, '" + (tableInfo.Direction == 1 ? "SaaSInstorage" : "SaaSOutstorage") + @"', '0', 'SaasDbContextLocator', '" + (tableInfo.Direction == 1 ? "warehouse_instorage" : "warehouse_outstorage") + @"', 'Norlavo.SYS.Application', @busName, 'busiapp', 0, NULL, now(), " + CurrentUserInfo.UserId + @", @userName, 0, " + tableInfo.Id + ", '" + (tableInfo.Direction == 1 ? "[{\"key\":1,\"ColumsKey\":\"details\",\"ColumsKeyName\":\"入库明细\",\"TableName\":\"warehouse_instoragedetail\",\"TableKey\":\"WareHouseInStorageId\"},{\"key\":2,\"ColumsKey\":\"lables\",\"ColumsKeyName\":\"上架明细\",\"TableName\":\"warehouse_instoragelable\",\"TableKey\":\"WareHouseInStorageId\"}]" : "[{\"key\":1,\"ColumsKey\":\"details\",\"ColumsKeyName\":\"出库明细\",\"TableName\":\"warehouse_outstoragedetail\",\"TableKey\":\"WarehouseOutstorageId\"},{\"key\":2,\"ColumsKey\":\"lableOuts\",\"ColumsKeyName\":\"拣货明细\",\"TableName\":\"warehouse_outstoragelable\",\"TableKey\":\"WarehouseOutstorageId\"}]") + @"',  '" + (tableInfo.Direction == 1 ? "warehouse_instoragedetail" : "warehouse_outstoragedetail" )+ @"', '" + (tableInfo.Direction == 1 ? "WareHouseInStorageId" : "WareHouseOutStorageId" )+ @"'," + CurrentUserInfo.TenantId.ToString() + @",0,1,1,0,1,1,1);";
                    // Copies the template's column rows (CodeGenId = TableId) from the master
                    // database into the new generator. Each new id is the source id plus 10000, so
                    // source row 500 becomes 10500. The effect type 'lsh' is rewritten to
                    // 'string', and the two copy-operation flags and the extension flag are forced
                    // to 'Y'. Columns already present under the new CodeGenId are skipped.
                    var sql2 = @"INSERT INTO `sys_code_gen_config`(`Id`, `CodeGenId`, `ColumnName`, `ColumnComment`, `NetType`, `DtoNetType`, `EffectType`, `FkEntityName`, `FkColumnName`, `FkColumnNetType`, `DictTypeCode`, `WhetherRetract`, `WhetherRequired`, `QueryWhether`, `QueryType`, `QuerySort`, `WhetherTable`, `WhetherOrderBy`, `ColumnKey`, `DataType`, `WhetherCommon`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`, `Sort`, `WhetherAdd`, `WhetherUpdate`, `WhetherWidth`, `WhetherAddTable`, `WhetherUpdateTable`, `WhetherViewTable`, `whetherAddIsOperation`, `whetherUpdateIsOperation`, `WhetherExtendField`, `WhetherDisplayArea`, `ExtendField`) 
select Id+10000, " + tableInfo.Id + @", `ColumnName`, `ColumnComment`, `NetType`, `DtoNetType`, case EffectType when 'lsh' then 'string' else EffectType end EffectType, `FkEntityName`, `FkColumnName`, `FkColumnNetType`, `DictTypeCode`, `WhetherRetract`, `WhetherRequired`, `QueryWhether`, `QueryType`, `QuerySort`, `WhetherTable`, `WhetherOrderBy`, `ColumnKey`, `DataType`, `WhetherCommon`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`, `Sort`, `WhetherAdd`, `WhetherUpdate`, `WhetherWidth`, `WhetherAddTable`, `WhetherUpdateTable`, `WhetherViewTable`, 'Y', 'Y', 'Y', `WhetherDisplayArea`, `ExtendField` from `" + MasterDBName + @"`.`sys_code_gen_config` where CodeGenId=" + tableInfo.TableId+ " and ColumnName not in(select ColumnName from sys_code_gen_config where CodeGenId="+ tableInfo.Id + " )";
                    // Second warehouse-menu link: Id and Menu_id are both the shared Id, and Ck_id
                    // takes the record's StorageId.
                    var sql3 = @"INSERT INTO `sys_warehouse_menu`(`Id`, `Ck_id`, `Menu_id`, `TenantId`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`) VALUES (" + tableInfo.Id + ", " + tableInfo.StorageId + ", " + tableInfo.Id + ", " + CurrentUserInfo.TenantId.ToString() + @",now(), NULL, " + CurrentUserInfo.UserId + @", @userName, NULL, '', 0);";
                    // Seeds a MySQL session variable to the shared Id plus 10000, then numbers the
                    // copied rows upward from there. Shared Id 1000 therefore gives ids 11001,
                    // 11002 and so on. The source is the direction's fixed template generator id
                    // in the master database. The SET and the INSERT travel in one command string.
                    var sql4 = @"SET @row_number = " + tableInfo.Id + "+10000;INSERT INTO `sys_code_gen_config`(`Id`, `CodeGenId`, `ColumnName`, `ColumnComment`, `NetType`, `DtoNetType`, `EffectType`, `FkEntityName`, `FkColumnName`, `FkColumnNetType`, `DictTypeCode`, `WhetherRetract`, `WhetherRequired`, `QueryWhether`, `QueryType`, `QuerySort`, `WhetherTable`, `WhetherOrderBy`, `ColumnKey`, `DataType`, `WhetherCommon`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`, `Sort`, `WhetherAdd`, `WhetherUpdate`, `WhetherWidth`, `WhetherAddTable`, `WhetherUpdateTable`, `WhetherViewTable`, `whetherAddIsOperation`, `whetherUpdateIsOperation`, `WhetherExtendField`, `WhetherDisplayArea`, `ExtendField`) "
                   + $"select (@row_number:=@row_number + 1), " + tableInfo.Id + ", `ColumnName`, `ColumnComment`, `NetType`, `DtoNetType`, `EffectType`, `FkEntityName`, `FkColumnName`, `FkColumnNetType`, `DictTypeCode`, `WhetherRetract`, `WhetherRequired`, `QueryWhether`, `QueryType`, `QuerySort`, `WhetherTable`, `WhetherOrderBy`, `ColumnKey`, `DataType`, `WhetherCommon`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`, `Sort`, `WhetherAdd`, `WhetherUpdate`, `WhetherWidth`, `WhetherAddTable`, `WhetherUpdateTable`, `WhetherViewTable`, `whetherAddIsOperation`, `whetherUpdateIsOperation`, `WhetherExtendField`, `WhetherDisplayArea`, `ExtendField` from `" + MasterDBName + "`.sys_code_gen_config where CodeGenId=" + (tableInfo.Direction == 1 ? 8003 : 8004) ;

                    // Order matters here. sql4 runs before sql2, so the direction's default
                    // columns are inserted first and sql2's NOT IN filter then drops any template
                    // column with the same name.
                    _sysMenuRep.SqlNonQuery(sql1, new MySqlParameter("@userName", CurrentUserInfo.Name ?? ""), new MySqlParameter("@busName", tableInfo.Name ?? ""));
                    _sysMenuRep.SqlNonQuery(sql3, new MySqlParameter("@userName", CurrentUserInfo.Name ?? ""));
                    _sysMenuRep.SqlNonQuery(sql4);
                    _sysMenuRep.SqlNonQuery(sql2);
                    // Calls ClearRedis with an empty id and the "login" category, as Delete also
                    // does after changing menus.
                    RedisClientHelper.ClearRedis("", "login");

                    #endregion
                }
                // Data carries the new shared Id so the caller can address the record and its
                // menu.
                var result = new XnRestfulResult<long>
                {
                    Success = true,
                    Message = "创建成功",
                    Data = tableInfo.Id
                };
                return result;
            }
            catch (Exception ex)
            {
                throw Oops.Oh("操作失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("delete")]
        public async Task<XnRestfulResult<long>> Delete(DeleteBasicTableStorageInput input)
        {
            // A null Ids array fails with "删除失败". An empty array passes, matches nothing and still
            // reports success.
            if (input.Ids != null)
            {
                // Ids with no matching row are ignored. ProjectToType maps the results into new
                // BasicTableStorage objects that are saved below.
                var list = _basicTableStorageRep.DetachedEntities.Where(a => input.Ids.Any(b => b == a.Id)).ProjectToType<BasicTableStorage>().ToList();

                // For each record, the deleted flag is set only in memory at first. The code-gen
                // and menu rows sharing its Id are flagged through SQL straight away, and the
                // "codeinfo" and "tablestorage" cache entries for that id are cleared.
                list.ForEach(x =>
                {
                    x.IsDeleted = true;
                    var codegen_sql = @"update sys_code_gen set  IsDeleted=1 where Id="+x.Id;
                    var menu_sql = @"update sys_menu set  IsDeleted=1 where Id=" + x.Id;
                    _sysMenuRep.SqlNonQuery(codegen_sql);
                    _sysMenuRep.SqlNonQuery(menu_sql);
                    RedisClientHelper.ClearRedis(x.Id.ToString(), "codeinfo");
                    RedisClientHelper.ClearRedis(x.Id.ToString(), "tablestorage");
                });

                // The in-memory IsDeleted changes are written for the whole list in one call,
                // after all the per-record SQL updates have run.
                _basicTableStorageRep.UpdateNow(list);
                RedisClientHelper.ClearRedis("", "login");
                var result = new XnRestfulResult<long>
                {
                    Success = true,
                    Message = "删除成功",
                    Data = 0
                };
                return result;
            }
            else
                throw Oops.Oh("删除失败");
        }

        /// <summary>
        /// 编辑动态表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("edit")]
        public async Task<XnRestfulResult<long>> Update(BasicTableStorage input)
        {
            try
            {
                // Only ExtendField is copied from the input; every other field sent is ignored. If
                // no row has input.Id, basictable is null, the assignment throws, and the catch
                // turns that into an "操作失败：" message.
                var basictable = _basicTableStorageRep.AsQueryable(false).FirstOrDefault(u => u.Id == input.Id);
                basictable.ExtendField = input.ExtendField;
               
                // Written immediately, so the response reflects a saved change.
                await _basicTableStorageRep.UpdateNowAsync(basictable);
                var result = new XnRestfulResult<long>
                {
                    Success = true,
                    Message = "更新成功",
                    Data = 0
                };
                return result;
            }
            catch (Exception ex)
            {
                throw Oops.Oh("操作失败：" + ex.Message);
            }
        }

        
        /// <summary>
        /// 获取单据详情
        /// </summary>
        /// <returns></returns>
        [HttpPost("detail")]
        public async Task<BasicTableStorage> Detail(BasicEntity input)
        {
            try
            {
                // Returns null when no row matches. Rows flagged deleted are not filtered out
                // here, unlike in Page.
                var basictable = _basicTableStorageRep.DetachedEntities.FirstOrDefault(u => u.Id == input.Id);
         
                return basictable;
            }
            catch (Exception ex)
            {
                throw Oops.Oh("操作失败：" + ex.Message);
            }
        }
        /// <summary>
        /// Builds the menu ancestor path. Pid 0 gives "[0],". Otherwise the result is the parent's
        /// own Pids followed by "[pid],", so a parent holding "[0]," with pid 7 yields "[0],[7],".
        /// If no menu has that pid, pmenu is null and the string build throws.
        /// </summary>
        [NonAction]
        private async Task<string> CreateNewPids(long pid)
        {
            if (pid == 0)
            {
                return $"[0],";
            }

            var pmenu = await _sysMenuRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == pid);
            return $"{pmenu.Pids}[{pid}],";
        }
    }

    /// <summary>
    /// Paging input that adds table name, table code and tenant filters; TenantId is carried as a
    /// string here.
    /// </summary>
    public class BasicTableInput : PageInputBase
    {
        public string? TableName { get; set; }

        public string? TableCode { get; set; }
        public string? TenantId { get; set; }
    }

    /// <summary>
    /// Id list for a bulk delete; null is allowed by the type.
    /// </summary>
    public class DeleteBasicTableInput
    {
        public long[]? Ids { get; set; }
    }

    /// <summary>
    /// Pairs a table definition with its field list.
    /// </summary>
    public class BasicTableConfig
    {
        public BasicTable tableInfo { get; set; }

        public List<BasicTableField> fieldList { get; set; }
    }

    /// <summary>
    /// Pairs a TableInfo with its FieldInfo columns, the same shape as BasicTableConfig with the
    /// lighter types.
    /// </summary>
    public class TableConfig
    {
        public TableInfo tableInfo { get; set; }

        public List<FieldInfo> fieldList { get; set; }
    }
    public class TableInfo
    {
        public long Id { get; set; }

        public string? TableName { get; set; }

        public string? TableCode { get; set; }
        public int TableType { get; set; }

        public long? TenantId { get; set; }
    }
    /// <summary>
    /// One column's code-generation settings. Its fields mirror the sys_code_gen_config columns
    /// that Add copies, and most of its flags are "Y"/"N" strings rather than booleans.
    /// </summary>
    public class FieldInfo
    {
        /// <summary>
        /// id
        /// </summary>
        public long Id { get; set; }

        public long CodeGenId { get; set; }
        /// <summary>
        /// 列名称
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// 原始列名称
        /// </summary>
        public string OriginalColumnName { get; set; }

        /// <summary>
        /// 小写列名称
        /// </summary>       
        public string LowerColumnName
        {
            get
            {
                // A blank name gives null. Otherwise only the first character is lowercased, so
                // "UserName" becomes "userName" and "A" becomes "a", since Substring(1) is empty.
                if (string.IsNullOrWhiteSpace(ColumnName)) return null;
                return ColumnName.Substring(0, 1).ToLower() + ColumnName.Substring(1);
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string ColumnComment { get; set; }
       
        /// <summary>
        /// .NET数据类型
        /// </summary>
        public string NetType { get; set; }

        /// <summary>
        /// .NET输入框DTO数据类型
        /// </summary>
        public string DtoNetType { get; set; }

        /// <summary>
        /// DTO是否是可空字段
        /// </summary>
        public string NetTypeIsNullLable { get; set; }

        /// <summary>
        /// 作用类型（字典）
        /// </summary>
        public string EffectType { get; set; }

        /// <summary>
        /// 外键实体名称
        /// </summary>
        public string FkEntityName { get; set; }

        /// <summary>
        /// 小写外键实体名称
        /// </summary>       
        public string LowerFkEntityName
        {
            get
            {
                // Same rule as LowerColumnName: null when blank, otherwise only the first letter
                // is lowercased, so "SysUser" becomes "sysUser".
                if (string.IsNullOrWhiteSpace(FkEntityName)) return null;
                return FkEntityName.Substring(0, 1).ToLower() + FkEntityName.Substring(1);
            }
        }

        /// <summary>
        /// 外键显示字段名称
        /// </summary>
        public string FkColumnName { get; set; }

        /// <summary>
        /// 小写外键字段名称
        /// </summary>       
        public string LowerFkColumnName
        {
            get
            {
                // Same first-letter rule applied to the foreign-key display column, so "RealName"
                // becomes "realName".
                if (string.IsNullOrWhiteSpace(FkColumnName)) return null;
                return FkColumnName.Substring(0, 1).ToLower() + FkColumnName.Substring(1);
            }
        }

        /// <summary>
        /// 显示列.NET数据类型
        /// </summary>
        public string FkColumnNetType { get; set; }

        public string DictTypeCode { get; set; }

        /// <summary>
        /// 是否是列表显示字段（Y-是，N-否）
        /// </summary>
        public string WhetherRetract { get; set; }

        /// <summary>
        /// 是否必填 (Y-是 N-否)
        /// </summary>
        public string WhetherRequired { get; set; }

        /// <summary>
        /// 是否是查询条件（Y-是，N-否）
        /// </summary>
        public string QueryWhether { get; set; }

        /// <summary>
        /// 查询方式（等于、不等于、大于、小于、范围、like、)
        /// </summary>
        public string QueryType { get; set; }

        /// <summary>
        /// 查询顺序
        /// </summary>
        public int QuerySort { get; set; }

        /// <summary>
        /// 是否列明细表（Y-是，N-否）
        /// </summary>
        public string WhetherTable { get; set; }

        /// <summary>
        /// 是否添加表格显示字段（Y-是，N-否）
        /// </summary>
        public string WhetherAddTable { get; set; }

        /// <summary>
        /// 是否修改表格显示字段（Y-是，N-否）
        /// </summary>
        public string WhetherUpdateTable { get; set; }

        /// <summary>
        /// 是否详情表格显示字段（Y-是，N-否）
        /// </summary>
        public string WhetherViewTable { get; set; }

        /// <summary>
        /// 是否是排序（Y-是，N-否）
        /// </summary>
        public string WhetherOrderBy { get; set; }

        /// <summary>
        /// 是否添加（Y-是，N-否）
        /// </summary>
        public string WhetherAdd { get; set; }

        /// <summary>
        /// 是否编辑（Y-是，N-否）
        /// </summary>
        public string WhetherUpdate { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 表格默认宽度
        /// </summary>
        public int WhetherWidth { get; set; }

        /// <summary>
        /// 是否添加表显示复制操作
        /// </summary>
        public string WhetherAddIsOperation { get; set; }

        /// <summary>
        /// 是否编辑表显示复制操作
        /// </summary>
        public string WhetherUpdateIsOperation { get; set; }

        public string ColumnKey { get; set; }
        /// <summary>
        /// 数据库类型名称
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// 是否是通用字段(Y-是, N-否)
        /// </summary>
        public string WhetherCommon { get; set; }

        /// <summary>
        /// EF Core's Comment attribute sets the column comment in the model; the value defaults to
        /// null.
        /// </summary>
        [Comment("扩展字段")]
        public string? ExtendField { get; set; }=null;

        /// <summary>
        /// 是否扩展字段（Y-是 N-否）
        /// </summary>
        public string WhetherExtendField { get; set; }

        /// <summary>
        /// 扩展字段是否显示单独块区（Y-是 N-否）
        /// </summary>
        public string WhetherDisplayArea { get; set; }
        /// <summary>
        /// Defaults to the Edit member of the core RowStatus enum, stored as its integer value.
        /// </summary>
        public int RowStatus { get; set; } = (int)Norlavo.SYS.Core.RowStatus.Edit;
    }

    /// <summary>
    /// Code-generator record as returned to callers, including its menu placement and SubItem data.
    /// </summary>
    public class BasicTableOutput
    {
        public long Id { get; set; }

        /// <summary>
        /// 作者名称
        /// </summary>
        public string AuthorName { get; set; }

        /// <summary>
        /// 类名称
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// 类型前缀
        /// </summary>
        public string? TablePrefix { get; set; }

        /// <summary>
        /// 生成模式
        /// </summary>
        public string GenerateType { get; set; }

        /// <summary>
        /// 数据库名称
        /// </summary>
        public string? DatabaseName { get; set; }

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 包名
        /// </summary>
        public string? PackageName { get; set; }

        /// <summary>
        /// 功能名称
        /// </summary>
        public string BusName { get; set; }

        /// <summary>
        /// 命名空间
        /// </summary>
        public string NameSpace { get; set; }

        /// <summary>
        /// 表注释
        /// </summary>
        public string TableComment { get; set; }

        /// <summary>
        /// 挂载菜单程序集
        /// </summary>
        public string? MenuApplication { get; set; }

        /// <summary>
        /// 菜单父Id
        /// </summary>
        public long MenuPid { get; set; }

        public long? MenuId { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        public string? MenuName { get; set; }

        /// <summary>
        /// 前端路由地址
        /// </summary>
        public string? Router { get; set; }

        /// <summary>
        /// 前端页面地址
        /// </summary>
        public string? Component { get; set; }

        /// <summary>
        /// 业务字段带多组件数据
        /// </summary>
        public string? SubItem { get; set; }

        /// <summary>
        /// Same Edit default as FieldInfo.RowStatus.
        /// </summary>
        public int RowStatus { get; set; } = (int)Norlavo.SYS.Core.RowStatus.Edit;
    }

    /// <summary>
    /// Paging input that adds a Direction and a name to the base paging fields.
    /// </summary>
    public class BasicTableStorageInput : PageInputBase
    {
        public int Direction { get; set; }
        public string? Name { get; set; }
    }

    /// <summary>
    /// Delete's input: a null Ids array is rejected, while an empty one succeeds with no effect.
    /// </summary>
    public class DeleteBasicTableStorageInput
    {
        public long[]? Ids { get; set; }
    }
    /// <summary>
    /// Describes one database column, carrying both its database type and its .NET type plus
    /// nullability.
    /// </summary>
    public class TableColumnOuput
    {
        public string ColumnName { get; set; }

        public string DataType { get; set; }

        public string NetType { get; set; }

        public string ColumnComment { get; set; }

        public string ColumnKey { get; set; }

        public bool IsNullable { get; set; }
    }

    /// <summary>
    /// Describes one database table, with its database name and the timestamps held as strings.
    /// </summary>
    public class TableOutput
    {
        /// <summary>
        /// 数据库名
        /// </summary>
        public string? DatabaseName { get; set; }
        /// <summary>
        /// 数据库名备注
        /// </summary>
        public string? DatabaseComment { get; set; }

        /// <summary>
        /// 表名
        /// </summary>
        public string? TableName { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public string UpdateTime { get; set; }

        /// <summary>
        /// 表注释
        /// </summary>
        public string TableComment { get; set; }
    }
}
