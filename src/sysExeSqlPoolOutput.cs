/*
 * Response shapes for the SQL pool endpoints: a stored template with its field and condition lists
 * still as JSON text, a key and value pair for table and column listings, the preview of a
 * generated statement, and the result of running one.
 */
namespace Norlavo.SYS.Application
{
    public class sysExeSqlPoolOutput
    {
        /// <summary>
        /// Sql名称
        /// </summary>
        public string SqlActionName
        {
            get;
            set;
        }

        /// <summary>
        /// Sql类型，1新增，0修改
        /// </summary>
        public int SqlType { get; set; }

        /// <summary>
        /// 表名脚本
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 属性脚本
        /// </summary>
        public string FieldSql { get; set; }

        /// <summary>
        /// 条件脚本
        /// </summary>
        public string WhereSql { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            get;
            set;
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get;
            set;
        }

        /// <summary>
        /// 所属租户
        /// </summary>
        public long TenantId { get; set; }

        /// <summary>
        /// 主键
        /// </summary>
        public long Id { get; set; }
    }

    /// <summary>
    /// Key holds a table or column name and Value its comment, as aliased in the schema queries of
    /// the service.
    /// </summary>
    public class KeyValueOutPut
    { 
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class GetExecuteSQLOutPut
    {
        public string SqlStr { get; set; }
        public int ImpactRow { get; set; }
        /// <summary>
        /// For an update preview this holds the matched rows as JSON text; for an insert preview it
        /// stays null and ImpactRow is 1.
        /// </summary>
        public object ImpactData { get; set; }
    }
    public class ExecuteSqlOutPut
    {
        public bool  IsSuccessful { get; set; }
        /// <summary>
        /// IsSuccessful is true only when at least one row changed.
        /// </summary>
        public int ImpactRow { get; set; }
    }
}
