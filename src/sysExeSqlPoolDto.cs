/*
 * Carries the fields of one SQL template record, the record that execution records point to
 * through SqlActionId. The record's TableName, which dynamicExecSql reads from the pool entity
 * itself, has no field here.
 */
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Entity;

namespace Norlavo.SYS.Application
{
    public class sysExeSqlPoolDto
    {
        public string SqlActionName { get; set; }

        public int SqlType { get; set; }

        public string SqlText { get; set; }

        public int IsDynamicSql { get; set; }

        public int Status { get; set; }
        /// <summary>
        /// 备注
        /// </summary>          
        public string Remark { get; set; }
        /// <summary>
        /// 租户ID
        /// </summary>          
        public long TenantId { get; set; }
        /// <summary>
        /// Id
        /// </summary>          
        public long Id { get; set; }
    }
}
