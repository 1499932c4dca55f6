using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 修改应用参数
/// </summary>
public class UpdateAppInput
{
    /// <summary>
    /// 应用Id
    /// </summary>
    [Required(ErrorMessage = "应用Id不能为空")]
    public long Id { get; set; }

    /// <summary>
    /// 应用名称
    /// </summary>
    public virtual string Name { get; set; }

    /// <summary>
    /// 应用编码
    /// </summary>
    public virtual string Code { get; set; }

    /// <summary>
    /// Active has no Required attribute, so it may arrive null.
    /// </summary>
    public string Active { get; set; }
    /// <summary>
    /// 状态
    /// </summary>
    public CommonStatus Status { get; set; }

    /// <summary>
    /// Sort is a plain int, so an omitted value stays 0.
    /// </summary>
    public int Sort { get; set; }
}
