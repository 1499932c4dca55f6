/*
 * Request models for dynamic-table endpoints. They cover a record write with a main-field map,
 * optional detail rows and nested detail tables, id-based deletes, single-record detail queries,
 * and an audit request carrying ids, audit type, status and reason.
 */
using Microsoft.EntityFrameworkCore;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// data starts as an empty map that compares keys ignoring case, so "Name" and "NAME" reach the
    /// same entry. details and mx are null when absent.
    /// </summary>
    public class DynamicTableInput
    {
        /// <summary>
        /// 基础信息表数据
        /// </summary>
        public Dictionary<string, object> data { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 明细表数据
        /// </summary>
        public List<Dictionary<string, object>>? details { get; set; }

        /// <summary>
        /// 明细嵌套所有表
        /// </summary>
        public List<List<Dictionary<string, object>>>? mx { get; set; }
        public long tid { get; set; }
        public long pid { get; set; }
        public int? v { get; set; }
    }

    public class DeleteDynamicTableInput
    {
        /// <summary>
        /// 删除Id集合
        /// </summary>
        public long[] Ids { get; set; }
        public long Id { get; set; }
        public long tid { get; set; }
        public long pid { get; set; }

        public int? v { get; set; }
    }

    /// <summary>
    /// 单条详情参数
    /// </summary>
    public class DetailDynamicTableInput
    {
        /// <summary>
        /// id主键
        /// </summary>
        public long Id { get; set; }
        public long tid { get; set; }

        public long pid { get; set; }
        public int? v { get; set; }

        /// <summary>
        /// Id或者主表Id
        /// </summary>
        public virtual bool isAll { get; set; } = false;
    }

    /// <summary>
    /// 审核
    /// </summary>
    public class BaseAuditModel
    {
        /// <summary>
        /// 删除Id集合
        /// </summary>
        public long[] Ids { get; set; }
        public long Id { get; set; }
        public int AuditType { get; set; }
        public int AuditStatus { get; set; }
        /// <summary>
        /// tid is nullable here, unlike in the other models, so an omitted value reads as null
        /// rather than 0.
        /// </summary>
        public long? tid { get; set; }
        public long pid { get; set; }
        public string? AuditReason { get; set; }
    }
}
