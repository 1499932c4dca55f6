/*
 * Lets users define custom forms from the screen. Add checks the submitted form and its fields and
 * saves the BasicTable row. BuildTable then writes MySQL-style DDL for a main table, plus a "_dt1"
 * detail table when any field is in area "S01", and saves the field rows. Add also creates a menu
 * entry with role grants, and BuildSetting copies field settings into the code-generation config
 * tables. Update drops and rebuilds the tables and config, and Delete only soft-deletes. The table
 * Id is reused as the menu Id, the sys_code_gen Id and each field's TableId, which ties these
 * steps together.
 */
using System.Text;
using Norlavo.SYS.Core;
using Furion.DatabaseAccessor;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Furion;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using System.Text.RegularExpressions;
using Norlavo.SYS.WMS.Application.SaaS;
using Norlavo.SYS.Core.Util;
using Yitter.IdGenerator;
using NPOI.SS.Formula.Eval;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 低代码
    /// </summary>
    [Route("api/BasicTable")]
    [ApiDescriptionSettings("SaaS", Name = "自定义表单服务", Order = 100)]
    public class BasicTableService : IBasicTableService, IDynamicApiController, ITransient
    {

        /// <summary>
        /// SysMenu and SysRoleMenu use the default context, while the form and field repositories
        /// use SaasDbContextLocator. _sysMenuRep also runs the raw SQL against sys_code_gen,
        /// sys_code_gen_config and sys_menu.
        /// </summary>
        private readonly IRepository<SysMenu> _sysMenuRep;
        private readonly IRepository<BasicTable, SaasDbContextLocator> _basicTableRep;
        private readonly IRepository<BasicTableField, SaasDbContextLocator> _basicTableFieldRep;
        private readonly IRepository<SysRoleMenu> _sysRoleMenuRep;
        private readonly ISysTenantService _sysTenantService;
        private readonly ISysUserRoleService _sysUserRoleService;
        /// <summary>
        /// 已有的业务表：表单只做配置，不建表也不删表
        /// </summary>
        private const string BusinessTables = "|erp_asnotice|erp_purchase|erp_sdorder|erp_torder|mes_mforder|mes_mreqorder|mes_mretorder|";
        public BasicTableService(IRepository<SysMenu> sysMenuRep, IRepository<SysRoleMenu> sysRoleMenuRep, IRepository<BasicTable, SaasDbContextLocator> basicTableRep, IRepository<BasicTableField, SaasDbContextLocator> basicTableFieldRep, ISysTenantService sysTenantService, ISysUserRoleService sysUserRoleService)
        {
            _sysMenuRep = sysMenuRep;
            _sysRoleMenuRep = sysRoleMenuRep;

            _basicTableRep = basicTableRep;
            _basicTableFieldRep = basicTableFieldRep;
            _sysTenantService = sysTenantService;
            _sysUserRoleService = sysUserRoleService;

        }

        /// <summary>
        /// 表单分页查询
        /// </summary>
        /// <returns></returns>
        [HttpPost("page")]
        public async Task<PageResult<BasicTable>> Page(PageInputBase input)
        {
            // Leaves out soft-deleted forms, applies the search filters in input, then pages with
            // PageNo and PageSize.
            var query = _basicTableRep.DetachedEntities.Where(u => u.IsDeleted != true).Search(input).ToADPagedList(input.PageNo, input.PageSize);

            return query;
        }
        [NonAction]
        public static string RenameCamelCase(string str)
        {
            // Lowercases only the first character, so "OrderNo" becomes "orderNo". A string that
            // already starts lowercase is returned as it is. The input must be non-empty, because
            // str[0] is read first.
            var firstLetter = str[0];
            if (firstLetter == char.ToLowerInvariant(firstLetter)) return str;
            var arr = str.ToCharArray();
            arr[0] = char.ToLowerInvariant(firstLetter);
            return new string(arr);
        }
        /// <summary>
        /// 新增查询
        /// </summary>
        /// <returns></returns>
        [HttpPost("add")]
        public async Task<XnRestfulResult<long>> Add(TableConfig input)
        {
            // Public tenants share the configured PublicDb. Any other tenant gets SaaSPrefix
            // followed by its ShortCode, so a prefix P and short code abc give the database name
            // Pabc.
            var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);
            var dbName = curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;
            string MasterDBName = App.Configuration["DbSet:MasterDb"];
            string _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            // Uniqueness is checked on the display name TableName among forms that aren't deleted,
            // not on TableCode.
            var isExist = await _basicTableRep.DetachedEntities.CountAsync(u => u.TableName == input.tableInfo.TableName && !u.IsDeleted);
            if (isExist > 0)
            {
                throw Oops.Oh("表单名称已存在，请勿重复创建");
            }
            string[] syskey = "id|createdtime|updatedtime|createduserid|createdusername|updateduserid|updatedusername|isdeleted|name".Split('|');
            // At least one field must be in the main area "M01"; "S01" marks fields of the detail
            // table.
            if (input.fieldList.All(p => p.WhetherDisplayArea != "M01"))
            {
                throw Oops.Oh("缺少主表字段，不能全是明细字段");
            }
            foreach (var item in input.fieldList)
            {
                // Detail fields are never shown as list columns or used as query conditions.
                if (item.WhetherDisplayArea == "S01")
                {
                    item.WhetherTable = "N";
                    item.QueryWhether = "N";

                }
                // Column names are placed into DDL and SQL as identifiers. So after trimming and
                // lowercasing the first letter, a name must be a lowercase letter followed by
                // letters, digits or underscores: "Qty" passes as "qty", while "qty-1" fails.
                item.ColumnName = RenameCamelCase(item.ColumnName.Trim());
                if (!Regex.IsMatch(item.ColumnName, "^[a-z][a-zA-Z0-9_]*$"))
                {
                    throw Oops.Oh("字段名：" + item.ColumnName + "不符合命名规则");
                }
            }
            try
            {
                // The new Id from YitIdHelper also becomes the menu Id, the sys_code_gen Id and
                // the TableId of every field.
                var tableInfo = input.tableInfo.Adapt<BasicTable>();

                tableInfo.Id = YitIdHelper.NextId();
                // A TableCode supplied by the caller is kept. A blank code is filled from the
                // type, so Id 123 gives "T_123" for type 1 or "S_123" for type 2. Any other
                // TableType is rejected.
                if (tableInfo.TableType == 1)
                {
                    if (string.IsNullOrEmpty(tableInfo.TableCode)) tableInfo.TableCode = "T_" + tableInfo.Id.ToString();
                }
                else if (tableInfo.TableType == 2)
                {
                    if (string.IsNullOrEmpty(tableInfo.TableCode)) tableInfo.TableCode = "S_" + tableInfo.Id.ToString();
                }
                else
                {
                    throw Oops.Oh("接口缺少参数TableType");
                }
                // Checked because the code is inserted into DDL, raw SQL and the menu router.
                CheckTableCode(tableInfo.TableCode);
                // Codes starting with "sys_" build their table in the master database; all others
                // go to the tenant database.
                bool issys = tableInfo.TableCode.StartsWith("sys_");
                foreach (var field in input.fieldList)
                {
                    // A blank NetType is taken from EffectType, and unknown effect types fall back
                    // to "string". For example, "integer" becomes "int", which getdbtype later
                    // turns into "int(0)", and "date" becomes "dateTime", which turns into
                    // "datetime(0)".
                    if (string.IsNullOrEmpty(field.NetType))
                    {
                        switch (field.EffectType)
                        {
                            case "switch":
                                field.NetType = "bool";
                                break;
                            case "decimal":
                                field.NetType = "decimal";
                                break;
                            case "fk":
                                field.NetType = "long";
                                break;
                            case "integer":
                                field.NetType = "int";
                                break;
                            case "date":
                            case "dateTime":
                                field.NetType = "dateTime";
                                break;
                            default:
                                field.NetType = "string";
                                break;
                        }
                    }
                }
                // Saved at once, before the field rows, the physical tables and the menu are
                // created.
                await _basicTableRep.InsertNowAsync(tableInfo);

                bool ismx = input.fieldList.Count(p => p.WhetherDisplayArea == "S01") > 0;
                // Tables are created in the tenant or master database. sys_ass_num numbering rows
                // always go to the master database.
                await BuildTable(issys ? MasterDBName : dbName, MasterDBName, tableInfo, input);
                // The parent menu is chosen by TableType: type 2 uses the second fixed id, every
                // other type the first.
                var pid = 375592452259909;
                if (tableInfo.TableType == 2)
                {
                    pid = 477519707680837;
                }
                // The menu shares the table's Id, which lets Delete mark the matching sys_menu
                // row. Every form routes to "/" plus its code and is shown by the shared
                // "Dynamics/index" component.
                var menu = new SysMenu
                {
                    Type = MenuType.Dir,
                    Pids = await CreateNewPids(pid),
                    Status = CommonStatus.ENABLE,
                    Router = "/" + tableInfo.TableCode,
                    OpenType = MenuOpenType.Component,
                    Component = "Dynamics/index",
                    Weight = MenuWeight.Console,
                    Visible = "Y",             // 是否可见
                    Icon = "appstore",
                    Id = tableInfo.Id,
                    Name = tableInfo.TableName,
                    Code = tableInfo.TableCode,
                    Application = App.Configuration["DbSet:MenuApp"] ?? "main",
                    Pid = pid,
                    Sort = 100,
                    TenantId = CurrentUserInfo.TenantId,
                };
                await menu.InsertAsync();
                //初始化仓库
                var wh_menu = new Sys_Warehouse_Menu
                {
                    Ck_id = 0,
                    Menu_id = menu.Id
                };
                await wh_menu.InsertAsync();
                // Every role of the current user is granted the new menu.
                var roleIdList = await _sysUserRoleService.GetUserRoleIdList(CurrentUserInfo.UserId);

                foreach (var role in roleIdList)
                {
                    await _sysRoleMenuRep.InsertAsync(new SysRoleMenu
                    {
                        SysRoleId = role,
                        SysMenuId = tableInfo.Id
                    });

                }
                // The parent menu is granted to all of the user's roles only when none of them has
                // it yet. If even one role already has it, no parent grants are added.
                if (_sysRoleMenuRep.DetachedEntities.Count(a => roleIdList.Contains(a.SysRoleId) && a.SysMenuId == pid) == 0)
                {
                    foreach (var role in roleIdList)
                    {
                        await _sysRoleMenuRep.InsertAsync(new SysRoleMenu
                        {
                            SysRoleId = role,
                            SysMenuId = pid
                        });
                    }
                }

                // Runs after the menu rows exist; its sys_code_gen row points MenuId at the same
                // Id.
                await BuildSetting(issys, issys ? MasterDBName : dbName, MasterDBName, tableInfo, input);

                // Clears the cached entries in the "login" group with an empty key after the menu
                // changes.
                RedisClientHelper.ClearRedis("", "login");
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
                // Exceptions inside the try block, including the Oops checks there, are rethrown
                // with the "操作失败：" prefix. Checks made before the try block are thrown unwrapped.
                throw Oops.Oh("操作失败：" + ex.Message);
            }
        }
        [NonAction]
        public async Task<bool> BuildTable(string db, string mdb, BasicTable tableInfo, TableConfig input)
        {
            // The lowercased code is wrapped in pipes so that only whole names match.
            // "ERP_Purchase" matches "|erp_purchase|", but "erp_pur" doesn't. For these tables
            // nothing is created: no DDL, no field rows and no numbering rows.
            if (BusinessTables.Contains("|" + tableInfo.TableCode.ToLower() + "|"))
            {
                return true;
            }
            string _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
            bool ismx = input.fieldList.Count(p => p.WhetherDisplayArea == "S01") > 0;
            // sb is the CREATE TABLE template with placeholders AAAAA and BBBBB. sb1 collects main
            // user columns and sb2 detail user columns, which start with mainid. sb3 holds main
            // system columns and sb4 detail system columns.
            StringBuilder sb = new StringBuilder();
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder sb3 = new StringBuilder();
            StringBuilder sb4 = new StringBuilder();
            sb.AppendLine("create table " + SaaSHelper.FixTableName(_dbProviderType, db, tableInfo.TableCode) + "(");
            sb.AppendLine("`Id` bigint(0) NOT NULL COMMENT 'Id主键',");
            sb.AppendLine("AAAAA");
            sb2.AppendLine("`mainid` bigint(0) NOT NULL COMMENT '主表主键',");
            // Names that clash with fixed system columns are compared in lowercase and never added
            // as user columns.
            string[] syskey = "id|createdtime|updatedtime|createduserid|createdusername|updateduserid|updatedusername|isdeleted|mainid|status|auditstatus|approveuser|approveusername|approvetime|approvememo|revokeuserid|revoketime|revokereason|tenantid|extendfield".Split('|');
            foreach (var item in input.fieldList)
            {
                var field = item.Adapt<BasicTableField>();
                field.Id = YitIdHelper.NextId();
                field.TableId = tableInfo.Id;
                // Only fields with WhetherExtendField "N" become physical columns, but every field
                // is still saved as a BasicTableField row below.
                if (!syskey.Contains(field.ColumnName.ToLower()) && field.WhetherExtendField == "N")
                {
                    if (field.WhetherDisplayArea == "M01")
                        sb1.AppendLine("`" + field.ColumnName + "` " + getdbtype(field.NetType) + " COMMENT '" + SqlEscape(field.ColumnComment) + "',");
                    if (field.WhetherDisplayArea == "S01")
                        sb2.AppendLine("`" + field.ColumnName + "` " + getdbtype(field.NetType) + " COMMENT '" + SqlEscape(field.ColumnComment) + "',");
                }
                // Each field gets a fresh Id and is linked to the table through TableId.
                await _basicTableFieldRep.InsertNowAsync(field);
                // For "lsh" fields, a numbering rule named "<TableCode>[_dt1]_<column>" is created
                // in the master sys_ass_num only if that code isn't there yet. A detail field
                // billNo on T_123 gives "T_123_dt1_billNo". The field's Id is reused as the rule's
                // Id.
                if (field.EffectType == "lsh" && _basicTableRep.SqlQuery("select Id from " + SaaSHelper.FixTableName(_dbProviderType, mdb, "sys_ass_num") + " where code=@code", new { code = tableInfo.TableCode + (field.WhetherDisplayArea == "S01" ? "_dt1" : "") + "_" + field.ColumnName }).Rows.Count == 0)
                {
                    var insql = "INSERT INTO " + SaaSHelper.FixTableName(_dbProviderType, mdb, "sys_ass_num") + "(`Id`, `code`, `name`, `numod`, `nupre`, `nflag`, `nunex`, `nulen`, `cudat`, `CreatedTime`,`notes`, `CreatedUserId`, `CreatedUserName`, `IsDeleted`, `TenantId`) VALUES (" + field.Id.ToString() + ", '" + SqlEscape(tableInfo.TableCode) + (field.WhetherDisplayArea == "S01" ? "_dt1" : "") + "_" + field.ColumnName + "', '" + SqlEscape(field.ColumnComment) + "', 'yymmdd', 'DY', 0, NULL, 5, NULL, now(), '" + SqlEscape(tableInfo.TableName) + "-" + SqlEscape(field.ColumnComment) + "生成', " + CurrentUserInfo.UserId.ToString() + ", '" + SqlEscape(CurrentUserInfo.Name) + "',  0," + CurrentUserInfo.TenantId.ToString() + ");";
                    await _basicTableRep.SqlNonQueryAsync(insql);
                }
            }
            // Audit columns are fixed. BBBBB sits at the end of the UpdatedUserName line, so the
            // sb3 or sb4 columns land just before IsDeleted.
            sb.AppendLine("`CreatedTime` datetime(6) NULL DEFAULT NULL COMMENT '创建时间',");
            sb.AppendLine("`UpdatedTime` datetime(6) NULL DEFAULT NULL COMMENT '更新时间',");
            sb.AppendLine("`CreatedUserId` bigint(0) NULL DEFAULT NULL COMMENT '创建者Id',");
            sb.AppendLine("`CreatedUserName` varchar(255) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci NULL DEFAULT NULL COMMENT '创建者名称',");
            sb.AppendLine("`UpdatedUserId` bigint(0) NULL DEFAULT NULL COMMENT '修改者Id',");
            sb.AppendLine("`UpdatedUserName` varchar(255) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci NULL DEFAULT NULL COMMENT '修改者名称',BBBBB");
            sb.AppendLine("`IsDeleted` tinyint(1) NOT NULL COMMENT '软删除标记',");
            sb.AppendLine("PRIMARY KEY (`Id`) USING BTREE");
            sb.AppendLine(")");
            sb.AppendLine("ENGINE = InnoDB CHARACTER SET = utf8mb4 COLLATE = utf8mb4_general_ci COMMENT = '自定义_" + SqlEscape(tableInfo.TableName) + "' ROW_FORMAT = Dynamic;");
            // The main table gets the status, approval, revoke, TenantId and ExtendField columns.
            // The detail table only gets TenantId and ExtendField through sb4.
            sb3.AppendLine("`Status` int(0) NOT NULL  DEFAULT 0 COMMENT '状态',");
            sb3.AppendLine("`AuditStatus` int(0) NOT NULL  DEFAULT 2 COMMENT '审批状态',");
            sb3.AppendLine("`ApproveUser` bigint(0) NULL DEFAULT NULL COMMENT '审批人Id',");
            sb3.AppendLine("`ApproveUserName` varchar(255) CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci NULL DEFAULT NULL COMMENT '审批人',");
            sb3.AppendLine("`ApproveTime` datetime(6) NULL DEFAULT NULL COMMENT '审批时间',");
            sb3.AppendLine("`ApproveMemo` varchar(255)  COMMENT '审批备注',");
            sb3.AppendLine("`RevokeUserId` int(0)  COMMENT '撤销人',");
            sb3.AppendLine("`RevokeTime` datetime(6) NULL DEFAULT NULL COMMENT '撤销时间',");
            sb3.AppendLine("`RevokeReason` varchar(255)  COMMENT '撤销原因',");
            sb3.AppendLine("`TenantId` bigint(0) NULL DEFAULT 0 COMMENT '租户ID',");
            sb4.AppendLine("`TenantId` bigint(0) NULL DEFAULT 0 COMMENT '租户ID',");
            sb3.AppendLine("`ExtendField` json NULL COMMENT '扩展字段',");
            sb4.AppendLine("`ExtendField` json NULL COMMENT '扩展字段',");
            // The main table's DDL fills AAAAA with the main user columns and BBBBB with the main
            // system columns.
            int ret1 = await _basicTableRep.SqlNonQueryAsync(sb.ToString().Replace("AAAAA", sb1.ToString()).Replace("BBBBB", sb3.ToString()));
            // The detail DDL reuses the same template, replacing every occurrence of TableCode
            // with TableCode plus "_dt1" (T_123 becomes T_123_dt1). It runs only when at least one
            // field is in "S01".
            if (ismx) await _basicTableRep.SqlNonQueryAsync(sb.ToString().Replace(tableInfo.TableCode, tableInfo.TableCode + "_dt1").Replace("AAAAA", sb2.ToString()).Replace("BBBBB", sb4.ToString()));
            return true;
        }
        /// <summary>
        /// 生成代码配置
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [NonAction]
        public async Task<bool> BuildSetting(bool issys, string db, string mdb, BasicTable tableInfo, TableConfig input, bool add = true)
        {
            // sql1 registers the form in sys_code_gen under the table's Id. The detail table name,
            // the "mainid" key and the SubItem JSON are filled only when a detail table exists,
            // and DatabaseName depends on issys.
            bool ismx = input.fieldList.Count(p => p.WhetherDisplayArea == "S01") > 0;
            string sql1 = "INSERT INTO `sys_code_gen`(`Id`, `AuthorName`, `TablePrefix`, `GenerateType`, `DatabaseName`, `TableName`,DetailTableName,DetailKey, `NameSpace`, `BusName`, `MenuApplication`, `MenuPid`, `LowCodeId`, `CreatedTime`, `CreatedUserId`, `CreatedUserName`,  `IsDeleted`, `MenuId`, `SubItem`, `TenantId`,IsOpenImport,IsOpenExcel,IsOpenAdd,IsOpenPrint,IsOpenEdit,IsOpenDelete,IsOpenAudit) VALUES (" + tableInfo.Id.ToString() + ", '" + SqlEscape(CurrentUserInfo.Name) + "', 'DynamicTable', '0', '" + (issys ? "MasterDbContextLocator" : "SaasDbContextLocator") + "', '" + SqlEscape(tableInfo.TableCode) + "','" + (ismx ? SqlEscape(tableInfo.TableCode) + "_dt1" : "") + "','" + (ismx ? "mainid" : "") + "', 'Norlavo.SYS.Application', '" + SqlEscape(tableInfo.TableName) + "', 'busiapp', 0, NULL, now(), " + CurrentUserInfo.UserId.ToString() + ", '" + SqlEscape(CurrentUserInfo.Name) + "', 0, " + tableInfo.Id.ToString() + ", '" + (ismx ? "[{\"key\":1,\"ColumsKey\":\"details\",\"ColumsKeyName\":\"明细\"}]" : "") + "', " + CurrentUserInfo.TenantId.ToString() + ",1,1,1,0,1,1,1);";
            // sql2 copies this form's saved fields from the db's basic_table_field into
            // sys_code_gen_config, keeping each field Id and using TableId as CodeGenId.
            string sql2 = "INSERT INTO `sys_code_gen_config`(`Id`, `CodeGenId`, `ColumnName`, `ColumnComment`, `NetType`, `DtoNetType`, `EffectType`, `FkEntityName`, `FkColumnName`, `FkColumnNetType`, `DictTypeCode`, `WhetherRetract`, `WhetherRequired`, `QueryWhether`, `QueryType`, `QuerySort`, `WhetherTable`, `WhetherOrderBy`, `ColumnKey`, `DataType`, `WhetherCommon`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`, `Sort`, `WhetherAdd`, `WhetherUpdate`, `WhetherWidth`, `WhetherAddTable`, `WhetherUpdateTable`, `WhetherViewTable`, `whetherAddIsOperation`, `whetherUpdateIsOperation`, `WhetherExtendField`, `WhetherDisplayArea`, `ExtendField`) \r\nselect `Id`, `TableId`, `ColumnName`, `ColumnComment`, `NetType`, `DtoNetType`, `EffectType`, `FkEntityName`, `FkColumnName`, `FkColumnNetType`, `DictTypeCode`, `WhetherRetract`, `WhetherRequired`, `QueryWhether`, `QueryType`, `QuerySort`, `WhetherTable`, `WhetherOrderBy`, `ColumnKey`, `DataType`, `WhetherCommon`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`, `Sort`, `WhetherAdd`, `WhetherUpdate`, `WhetherWidth`, `WhetherAddTable`, `WhetherUpdateTable`, `WhetherViewTable`, `whetherAddIsOperation`, `whetherUpdateIsOperation`, `WhetherExtendField`, `WhetherDisplayArea`, `ExtendField` from `" + db + "`.`basic_table_field` where TableId=" + tableInfo.Id.ToString();
            // sql4 copies the template rows stored under CodeGenId 800000000000000 in the master
            // config, attaching them to this form. Ids are numbered from the table Id plus 10001
            // upward, so table Id 5000 gives 15001, 15002 and so on.
            string sql4 = "SET @row_number = " + tableInfo.Id.ToString() + "+10000;" +
                "INSERT INTO `sys_code_gen_config`(`Id`, `CodeGenId`, `ColumnName`, `ColumnComment`, `NetType`, `DtoNetType`, `EffectType`, `FkEntityName`, `FkColumnName`, `FkColumnNetType`, `DictTypeCode`, `WhetherRetract`, `WhetherRequired`, `QueryWhether`, `QueryType`, `QuerySort`, `WhetherTable`, `WhetherOrderBy`, `ColumnKey`, `DataType`, `WhetherCommon`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`, `Sort`, `WhetherAdd`, `WhetherUpdate`, `WhetherWidth`, `WhetherAddTable`, `WhetherUpdateTable`, `WhetherViewTable`, `whetherAddIsOperation`, `whetherUpdateIsOperation`, `WhetherExtendField`, `WhetherDisplayArea`, `ExtendField`) "
                + " select (@row_number:=@row_number + 1), " + tableInfo.Id.ToString() + ", `ColumnName`, `ColumnComment`, `NetType`, `DtoNetType`, `EffectType`, `FkEntityName`, `FkColumnName`, `FkColumnNetType`, `DictTypeCode`, `WhetherRetract`, `WhetherRequired`, `QueryWhether`, `QueryType`, `QuerySort`, `WhetherTable`, `WhetherOrderBy`, `ColumnKey`, `DataType`, `WhetherCommon`, `CreatedTime`, `UpdatedTime`, `CreatedUserId`, `CreatedUserName`, `UpdatedUserId`, `UpdatedUserName`, `IsDeleted`, `Sort`, `WhetherAdd`, `WhetherUpdate`, `WhetherWidth`, `WhetherAddTable`, `WhetherUpdateTable`, `WhetherViewTable`, `whetherAddIsOperation`, `whetherUpdateIsOperation`, `WhetherExtendField`, `WhetherDisplayArea`, `ExtendField` from `" + mdb + "`" + ".sys_code_gen_config where CodeGenId=800000000000000";
            // Only Add inserts sql1; Update keeps the existing sys_code_gen row and changes its
            // BusName instead. The template rows from sql4 are written before the form's own
            // fields from sql2.
            if (add) _sysMenuRep.SqlNonQuery(sql1);
            _sysMenuRep.SqlNonQuery(sql4);

            _sysMenuRep.SqlNonQuery(sql2);
            return true;
        }
        /// <summary>
        /// 表单删除
        /// </summary>
        /// <returns></returns>
        [HttpPost("delete")]
        public async Task<XnRestfulResult<long>> Delete(DeleteBasicTableInput input)
        {
            // A null Ids list fails with "删除失败". An empty list, or ids that aren't found, succeed
            // without changing anything.
            if (input.Ids != null)
            {
                // Soft delete: the form, its sys_code_gen row and its sys_menu row with the same
                // Id are marked deleted. The physical tables, fields and data are kept, and the
                // per-id "codeinfo" cache is cleared.
                var list = _basicTableRep.DetachedEntities.Where(a => input.Ids.Any(b => b == a.Id)).ProjectToType<BasicTable>().ToList();
                list.ForEach(x =>
                {
                    x.IsDeleted = true;
                    var sql = "update sys_code_gen set  IsDeleted=1 where Id=" + x.Id.ToString();
                    var sql2 = "update sys_menu set  IsDeleted=1 where Id=" + x.Id.ToString();
                    _sysMenuRep.SqlNonQuery(sql);
                    _sysMenuRep.SqlNonQuery(sql2);
                    RedisClientHelper.ClearRedis(x.Id.ToString(), "codeinfo");
                });
                _basicTableRep.UpdateNow(list);
                RedisClientHelper.ClearRedis("", "login");
                var result = new XnRestfulResult<long>
                {
                    Success = true,
                    Message = "删除成功",
                    Data = 0
                };
                return result;
            }
            throw Oops.Oh("删除失败");
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("edit")]
        public async Task<XnRestfulResult<long>> Update(TableConfig input)
        {
            try
            {
                // Only column names are checked here. The main-field check, the "S01" flags and
                // the NetType defaults applied in Add don't run, so getdbtype needs every incoming
                // field to already carry a NetType.
                foreach (var item in input.fieldList)
                {
                    item.ColumnName = RenameCamelCase(item.ColumnName.Trim());
                    if (!Regex.IsMatch(item.ColumnName, "^[a-z][a-zA-Z0-9_]*$"))
                    {
                        throw Oops.Oh("字段名：" + item.ColumnName + "不符合命名规则");
                    }
                }
                // Only TableName can change, and only when a non-empty one is sent. TableCode and
                // TableType stay as they are.
                var basictable = _basicTableRep.AsQueryable(false).FirstOrDefault(u => u.Id == input.tableInfo.Id);
                if (!string.IsNullOrEmpty(input.tableInfo.TableName))
                {
                    basictable.TableName = input.tableInfo.TableName;

                }
                // Existing field rows take the new comment by matching Id and are saved. They are
                // then deleted below before BuildTable inserts fresh rows from the input, so field
                // ids change on every edit.
                var list = _basicTableFieldRep.DetachedEntities.Where(a => a.TableId == basictable.Id).ProjectToType<BasicTableField>().ToList();
                list.ForEach(x =>
                {
                    var info = input.fieldList.FirstOrDefault(p => p.Id == x.Id);
                    if (info != null)
                    {
                        x.ColumnComment = info.ColumnComment;
                    }
                });
                await _basicTableRep.UpdateNowAsync(basictable);
                await _basicTableFieldRep.UpdateNowAsync(list);
                var curtenant = _sysTenantService.Page().FirstOrDefault(p => p.Id == CurrentUserInfo.TenantId);
                var dbName = curtenant.TenantType == TenantTypeEnum.Public ? App.Configuration["DbSet:PublicDb"] : App.Configuration["DbSet:SaaSPrefix"] + curtenant.ShortCode;
                string MasterDBName = App.Configuration["DbSet:MasterDb"];
                CheckTableCode(basictable.TableCode);
                bool issys = basictable.TableCode.StartsWith("sys_");
                string _dbProviderType = App.Configuration["DbProviderType:MultiTenant"] ?? "MySql";
                // Drops both the main and the "_dt1" table, so all rows stored in a custom form
                // are lost when it is rebuilt. Business tables are never dropped.
                string sql0 = "drop table if exists " + _dbProviderType.FixTableName(issys ? MasterDBName : dbName, basictable.TableCode) + "," + _dbProviderType.FixTableName(issys ? MasterDBName : dbName, basictable.TableCode + "_dt1");
                if (!BusinessTables.Contains("|" + basictable.TableCode.ToLower() + "|"))
                    _sysMenuRep.SqlNonQuery(sql0);
                await _basicTableFieldRep.DeleteNowAsync(list);
                await BuildTable(issys ? MasterDBName : dbName, MasterDBName, basictable, input);
                // The code-generation header keeps its row with only BusName renamed. Its old
                // config rows are deleted so BuildSetting, with add false, can write them again.
                string sql1 = "update sys_code_gen set  BusName='" + SqlEscape(basictable.TableName) + "' where Id=" + basictable.Id.ToString();
                string sql2 = "delete from sys_code_gen_config where CodeGenId=" + basictable.Id.ToString();
                _sysMenuRep.SqlNonQuery(sql1);
                _sysMenuRep.SqlNonQuery(sql2);
                await BuildSetting(issys, issys ? MasterDBName : dbName, MasterDBName, basictable, input, false);
                RedisClientHelper.ClearRedis(input.tableInfo.Id.ToString(), "codeinfo");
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
        /// 获取详情
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost("detail")]
        public async Task<BasicTableConfig> Detail(BasicEntity input)
        {
            try
            {
                // An unknown Id leaves basictable null. The next line then throws, and the error
                // is reported with the "操作失败：" prefix.
                var basictable = _basicTableRep.DetachedEntities.FirstOrDefault(u => u.Id == input.Id);
                var list = _basicTableFieldRep.DetachedEntities.Where(a => a.TableId == basictable.Id).ProjectToType<BasicTableField>().ToList();

                var result = new BasicTableConfig
                {
                    tableInfo = basictable,
                    fieldList = list
                };
                return result;
            }
            catch (Exception ex)
            {
                throw Oops.Oh("操作失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 创建新的pids
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        [NonAction]
        private async Task<string> CreateNewPids(long pid)
        {
            // A path lists every ancestor in brackets. pid 0 gives "[0],". A parent whose Pids is
            // "[0],[10]," with pid 20 gives "[0],[10],[20],". A nonzero pid must exist as a menu,
            // because its Pids is read.
            if (pid == 0)
            {
                return "[0],";
            }

            var pmenu = await _sysMenuRep.DetachedEntities.FirstOrDefaultAsync(u => u.Id == pid);

            return pmenu.Pids + "[" + pid + "],";
        }


        [NonAction]
        private string getdbtype(string lx)
        {

            // long, string, bool and decimal have fixed column types. Any other name must be a
            // plain identifier and is lowercased with "(0)" added, so "dateTime" becomes
            // "datetime(0)" and "int" becomes "int(0)".
            switch (lx.ToLower())
            {
                case "long": return "bigint(0)";
                case "string": return "varchar(255)";
                case "bool": return "tinyint(0)";
                case "decimal": return "decimal(18,3)";
                default:
                    if (!Regex.IsMatch(lx, @"^[a-zA-Z][a-zA-Z0-9_]*\z"))
                    {
                        throw Oops.Oh("字段类型：" + lx + "不符合命名规则");
                    }
                    return lx.ToLower() + "(0)";
            }
        }

        [NonAction]
        private static void CheckTableCode(string code)
        {
            // A code must start with a letter or underscore and contain only letters, digits and
            // underscores; \z anchors the very end. "T_123" passes, while null and "t-1" are
            // rejected.
            if (code == null || !Regex.IsMatch(code, @"^[A-Za-z_][A-Za-z0-9_]*\z"))
            {
                throw Oops.Oh("表编码：" + code + "不符合命名规则");
            }
        }

        [NonAction]
        private static string SqlEscape(string value)
        {
            // Backslashes are doubled and single quotes become two quotes for MySQL string
            // literals, so O'Brien becomes O''Brien. Null stays null, and string concatenation
            // then adds nothing.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
