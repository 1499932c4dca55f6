/*
 * Offers read-only database metadata lookups as dynamic API endpoints. It lists every
 * IDbContextLocator type found in the loaded assemblies along with the physical database each one
 * connects to, the schemas a chosen connection sees, and the tables and columns that
 * information_schema reports. Each query is raw MySQL SQL run through Furion's Db helpers or
 * through the code generation repository's connection. The column lookup chooses its connection
 * from the databaseName argument, and for non-customer requests it chooses the schema from
 * configuration based on the table name.
 */
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Data.Common;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.Common.BasicService
{
    /// <summary>
    /// 核心库
    /// </summary>
    [Route("api/[Controller]"), ApiDescriptionSettings("核心库", Name = "SysCommon", Order = 100)]
    public class SysCommonService : ISysCommonService, ITransient, IDynamicApiController
    {
        private readonly IRepository<SysCodeGen> _sysCodeGenRep; //代码生成配置表 仓储

        /// <summary>
        /// 构造函数
        /// </summary>
        public SysCommonService(IRepository<SysCodeGen> sysCodeGenRep)
        {
            _sysCodeGenRep = sysCodeGenRep;
        }

        /// <summary>
        /// 获取所有数据库 
        /// </summary>
        [HttpGet("DatabaseList")]
        public async Task<List<DatabaseOutput>> GetDatabaseList()
        {
            // Every type in every loaded assembly is scanned. Each type implementing
            // IDbContextLocator becomes an entry whose DatabaseComment starts as the type's full
            // name and is later replaced by the connected database name.
            var DbContextLocators = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes().Where(t => t.GetInterfaces().Contains(typeof(IDbContextLocator))))
                .Select(x => new DatabaseOutput { DatabaseName = x.Name, DatabaseComment = x.FullName, DbContext = x })
                .ToList();

            DbContext dbContext = Db.GetDbContext();
            foreach (var item in DbContextLocators)
            {
                // If a locator cannot be resolved or connected, the exception is swallowed and
                // that entry keeps its full type name. One failing context therefore does not stop
                // the list.
                try
                {
                    dbContext = Db.GetDbContext(item.DbContext);
                    item.DatabaseComment = dbContext.Database.GetDbConnection().Database;
                }
                catch (Exception)
                {
                }
                // The Type reference is cleared, so the returned list carries only names and
                // comments.
                item.DbContext = null;
            }

            return DbContextLocators;
        }

        /// <summary>
        /// 获取所有数据库表信息
        /// </summary>
        /// <param name="db">数据库名称，目前仅支持CustomDbContextLocator(客户系统数据) 和 MasterDbContextLocator(主系统数据库)</param>
        [HttpGet("TableList")]
        public async Task<DataTable> GetTableList(string db)
        {
            // Grouping the tables view by schema gives one row per schema that the connection can
            // see.
            var SelectDatabaseSQL = @"SELECT TABLE_SCHEMA
FROM  information_schema.`TABLES`
group by TABLE_SCHEMA";

            // Any value other than the two locator names, including null or empty, falls back to
            // the default connection.
            if (db == "CustomDbContextLocator")
            {
                var cdb = Db.GetSqlRepository<CustomDbContextLocator>();
                return cdb.SqlQuery(SelectDatabaseSQL);
            }
            else if (db == "MasterDbContextLocator")
            {
                var mdb = Db.GetSqlRepository<MasterDbContextLocator>();
                return mdb.SqlQuery(SelectDatabaseSQL);
            }
            else
            {
                var sdb = Db.GetSqlRepository();
                return sdb.SqlQuery(SelectDatabaseSQL);
            }
        }


        /// <summary>
        /// 获取数据库表信息 
        /// </summary>
        [HttpGet("GetDataBaseTableInfo")]
        public async Task<List<KeyValueOutPut>> GetDataBaseTableInfo(string databaseName, string tableName)
        {
            // TABLE_TYPE limits the result to base tables, so views are excluded. Table name maps
            // to key and table comment to value.
            var sql = @"SELECT table_name as `key`,table_comment as `value` FROM  information_schema.`TABLES` WHERE `TABLE_SCHEMA`=@databaseName AND `TABLE_TYPE`='BASE TABLE'";

            if (!string.IsNullOrEmpty(tableName))
            {
                // This makes a substring match. For example, tableName "order" is bound as
                // "%order%". When tableName is empty, the parameter is still sent but this clause
                // is not added, so every base table in the schema is returned.
                sql += " AND table_name like @tableName";
            }

            // The query always runs on the code generation repository's connection, whatever
            // database is named.
            var tableInfos = await _sysCodeGenRep.SqlQueryAsync<KeyValueOutPut>(sql, new { databaseName, tableName = "%" + tableName + "%" });

            return tableInfos;
        }

        /// <summary>
        /// 获取表所有字段信息
        /// </summary>
        /// <param name="databaseName">数据库 CustomDbContextLocator(代表客户库) 、MasterDbContextLocator(主库) 、 "" (本地业务库loc)</param>
        /// <param name="tableName">表名 </param>
        [HttpGet("InformationList")]
        public async Task<List<TableColumnOuput>> GetTableList(string databaseName, string tableName)
        {
            // The column lookup requires a table name and raises a friendly error when it is
            // missing.
            if (string.IsNullOrEmpty(tableName))
                throw Oops.Oh("请选择表名称");

            #region 判断数据库是否存在
            var icus = false;
            var tbwhere = "";
            if (databaseName == "CustomDbContextLocator")
            {
                // No schema condition is added for the customer connection, so columns from every
                // schema there that has a table of this name are returned together.
                icus = true;
            }
            else
            {
                // Tables starting with "sys_" (case-sensitive) or named basic_storage (any case)
                // use the DbSet:MasterDb schema, and all others use DbSet:PublicDb. For example,
                // sys_user goes to MasterDb and order_item goes to PublicDb.
                var dbName = (tableName.StartsWith("sys_") || tableName.ToLower() == "basic_storage") ? App.Configuration["DbSet:MasterDb"] : App.Configuration["DbSet:PublicDb"];
                tbwhere = " `TABLE_SCHEMA`='" + dbName + "' AND ";
            }
            #endregion

            var sql = $@"SELECT COLUMN_NAME as `ColumnName`,COLUMN_COMMENT as `ColumnComment`,COLUMN_TYPE as 'DataType',COLUMN_KEY as 'ColumnKey',IS_NULLABLE as 'IsNullable'
FROM  information_schema.`COLUMNS`
WHERE {tbwhere} `table_name`=@tableName;";

            // Only the customer locator gets its own connection. Every other value, including
            // MasterDbContextLocator, queries the default connection, filtered by the schema
            // chosen above.
            var tbx = icus
                ? await Db.GetSqlRepository<CustomDbContextLocator>().SqlQueryAsync<TableColumnOuput>(sql, new { tableName })
                : await Db.GetSqlRepository().SqlQueryAsync<TableColumnOuput>(sql, new { tableName });

            return tbx;
        }


    }
}
