using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application;

/// <summary>
/// 设置用户数据状态输入参数
/// </summary>
public class UpdateUserStatusInput : BaseId
{
    /// <summary>
    /// 数据状态枚举
    /// </summary>
    public CommonStatus Status { get; set; }
}
