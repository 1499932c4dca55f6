using System.ComponentModel.DataAnnotations;
using Furion.DatabaseAccessor;

namespace Norlavo.SYS.Core;

/// <summary>
/// 实体基类：Id 为 0 时加入上下文即由 YitIdHelper 生成；创建、更新的时间和用户由 DefaultDbContext 写入；
/// IsDeleted 为 true 的行被查询过滤器隐藏
/// </summary>
public abstract class EntityBase : IPrivateEntity
{
    [Key]
    public virtual long Id { get; set; }

    /// <summary>创建时间</summary>
    public virtual DateTime? CreatedTime { get; set; }

    /// <summary>更新时间</summary>
    public virtual DateTime? UpdatedTime { get; set; }

    /// <summary>创建者Id</summary>
    public virtual long? CreatedUserId { get; set; }

    /// <summary>创建者名称</summary>
    [MaxLength(50)]
    public virtual string CreatedUserName { get; set; }

    /// <summary>修改者Id</summary>
    public virtual long? UpdatedUserId { get; set; }

    /// <summary>修改者名称</summary>
    [MaxLength(50)]
    public virtual string UpdatedUserName { get; set; }

    /// <summary>软删除标记</summary>
    public virtual bool IsDeleted { get; set; }
}
