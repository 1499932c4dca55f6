using Mapster;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 系统参数配置表输出参数
/// </summary>
public class SysConfigOutput
{
    /// <summary>
    /// 文件地址
    /// </summary>
    public string SysFileUrl { get; set; }
    
    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// 值
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// 系统内置:Y-是，N-否
    /// </summary>
    public string SysFlag { get; set; }

    /// <summary>
    /// 系统文件ID
    /// </summary>
    public long SysFileId { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    public CommonStatus Status { get; set; }

    /// <summary>
    /// 分组编码
    /// </summary>
    public string GroupCode { get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// 创建时间
    /// </summary>
    public DateTime? CreatedTime { get; set; }

    /// <summary>
    /// 更新时间
    /// </summary>
    public DateTime? UpdatedTime { get; set; }

    /// <summary>
    /// 创建者Id
    /// </summary>
    public long? CreatedUserId { get; set; }

    /// <summary>
    /// 创建人姓名
    /// </summary>
    public string CreatedUserName { get; set; }

    /// <summary>
    /// 修改者Id
    /// </summary>
    public long? UpdatedUserId { get; set; }

    /// <summary>
    /// 修改人姓名
    /// </summary>
    public string UpdatedUserName { get; set; }

    /// <summary>
    /// 租户Id
    /// </summary>
    public long? TenantId { get; set; }
}
