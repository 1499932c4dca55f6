/*
 * Common columns for SaaS table entities: a long key, an optional main-record id, creation and
 * update stamps with user id and name, and soft-delete and update flags. A small descriptor of
 * sub-table links follows. The EF Core [Comment] attributes set the database column comments in
 * the model.
 */
using Microsoft.EntityFrameworkCore;

namespace Norlavo.SYS.Application
{

    /// <summary>
    /// saas基础实体类(简版)
    /// </summary>
    public class BasicEntity
    {
        /// <summary>
        /// Id主键
        /// </summary>
        [Comment("Id主键")]
        public long Id { get; set; }
        /// <summary>
        /// 主表Id
        /// </summary>
        [Comment("主表主键")]
        public long? mainid { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [Comment("创建时间")]
        public DateTime? CreatedTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [Comment("更新时间")]
        public DateTime? UpdatedTime { get; set; }

        /// <summary>
        /// 创建者
        /// </summary>
        [Comment("创建者Id")]
        public long? CreatedUserId { get; set; }
        /// <summary>
        /// 创建姓名
        /// </summary>
        [Comment("创建者名称")]
        public string? CreatedUserName { get; set; }
        /// <summary>
        /// 修改者
        /// </summary>
        [Comment("修改者Id")]
        public long? UpdatedUserId { get; set; }

        /// <summary>
        /// 修改姓名
        /// </summary>
        [Comment("修改者名称")]
        public string? UpdatedUserName { get; set; }

        /// <summary>
        /// 软删除标记
        /// </summary>
        [Comment("软删除标记")]
        public bool IsDeleted { get; set; } = false;

        /// <summary>
        /// Both flags start false on a new instance, so a record counts as neither deleted nor
        /// updated until one is set.
        /// </summary>
        [Comment("是否更新")]
        public bool IsUpdated { get; set; } = false;
    }

    /// <summary>
    /// All text fields are nullable, and key defaults to 0.
    /// </summary>
    public class SubTabs
    {
        public long key { get; set; }
        public string? ColumsKey { get; set; }
        public string? ColumsKeyName { get; set; }
        public string? TableName { get; set; }
        public string? TableKey { get; set; }
    }
}
