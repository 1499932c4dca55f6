using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Core;

/// <summary>
/// 租户表：公共库类型的租户数据在 DbSet:PublicDb，其它类型在 DbSet:SaaSPrefix + ShortCode
/// </summary>
public class SysTenant : EntityBase
{
    /// <summary>公司名称</summary>
    [Required, MaxLength(100)]
    public string Name { get; set; }

    /// <summary>租户编码（登录时的 TenantCode）</summary>
    [MaxLength(50)]
    public string Code { get; set; }

    /// <summary>库名简称</summary>
    [MaxLength(50)]
    public string ShortCode { get; set; }

    /// <summary>租户类型</summary>
    public TenantTypeEnum TenantType { get; set; }

    /// <summary>管理员名称</summary>
    [MaxLength(50)]
    public string AdminName { get; set; }

    /// <summary>主机</summary>
    [MaxLength(100)]
    public string Host { get; set; }

    /// <summary>电子邮箱</summary>
    [MaxLength(50)]
    public string Email { get; set; }

    /// <summary>电话</summary>
    [MaxLength(20)]
    public string Phone { get; set; }

    /// <summary>Logo 地址</summary>
    public string LogoUrl { get; set; }

    /// <summary>数据库连接</summary>
    public string Connection { get; set; }

    /// <summary>备注</summary>
    public string Remark { get; set; }
}
