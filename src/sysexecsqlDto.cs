/*
 * Request and response shapes for SQL execution records and for running SQL against a template.
 * sysexecsqlDto and sysexecsqlInput hold a record's columns, and sysexecsqlSearch adds filters for
 * Page. bizexecsqlInput drives the execution endpoints: SqlList feeds execSql and updateList feeds
 * dynamicExecSql.
 */
using System.Collections.Generic;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;

namespace Norlavo.SYS.Application
{
    public class sysexecsqlDto
    {
        /// <summary>
        /// 执行SQLID
        /// </summary>          
        public long SqlActionId { get; set; }
        /// <summary>
        /// 执行SQL文
        /// </summary>          
        public string SqlText { get; set; }
        /// <summary>
        /// 执行SQL说明
        /// </summary>          
        public string SqlExeDesc { get; set; }
        /// <summary>
        /// 备注
        /// </summary>          
        public string Remark { get; set; }
        /// <summary>
        /// 执行状态
        /// </summary>          
        public int Status { get; set; }
        /// <summary>
        /// 耗费时间
        /// </summary>          
        public long ExeTime { get; set; }
        /// <summary>
        /// 租户ID
        /// </summary>          
        public long TenantId { get; set; }
        /// <summary>
        /// Id
        /// </summary>          
        public long Id { get; set; }
    }

    /// <summary>
    /// Page reads only SqlActionId, SqlExeDesc and SqlActionName besides the paging fields, and a
    /// null or empty filter adds no condition.
    /// </summary>
    public class sysexecsqlSearch : PageInputBase
    {
        public virtual long? SqlActionId { get; set; }
        public string SqlActionName { get; set; }
        public virtual string SqlText { get; set; }

        public virtual string SqlExeDesc { get; set; }

        public virtual string Remark { get; set; }

        public virtual int? Status { get; set; }

        public virtual long? ExeTime { get; set; }

        public virtual long? TenantId { get; set; }

    }

    public class sysexecsqlInput
    {
        /// <inheritdoc />
        public virtual long SqlActionId { get; set; }
        /// <inheritdoc />
        public virtual string SqlText { get; set; }

        /// <inheritdoc />
        public virtual string SqlExeDesc { get; set; }

        /// <inheritdoc />
        public virtual string Remark { get; set; }

        /// <inheritdoc />
        public virtual int Status { get; set; }

        /// <inheritdoc />
        public virtual long ExeTime { get; set; }

        /// <inheritdoc />
        public virtual long TenantId { get; set; }

    }

    public class bizexecsqlInput
    {
        /// <summary>
        /// The template's Id; both execution endpoints write it as SqlActionId on every record they
        /// log.
        /// </summary>
        public long Id { get; set; }
        public List<updateList> updateList { get; set; }
        public List<string> SqlList { get; set; }

    }

    public class updateList
    {
        /// <summary>
        /// Groups run in ascending groupindex, and ties keep their arrival order because LINQ
        /// OrderBy is stable.
        /// </summary>
        public int groupindex { get; set; }

        public List<updatesqllist> updatesqllist { get; set; }
        public string updatesqlInfo { get; set; }

        public List<updatesqllist> wheresqllist { get; set; }
    }
    public class updatesqllist
    {
        /// <summary>
        /// Read only for conditions: "in" wraps value in parentheses unquoted, and any other
        /// operator wraps it in single quotes. SET items ignore it and send value as a parameter.
        /// </summary>
        public string cOperator { get; set; }
        public string key { get; set; }

        public string value { get; set; }

    }
}
