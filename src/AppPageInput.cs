namespace Norlavo.SYS.Application;

/// <summary>
/// 应用列表查询参数
/// </summary>
public class AppPageInput : PageInputBase
{
    /// <summary>
    ///名称
    /// </summary>
    public virtual string Name { get; set; }


    /// <summary>
    /// 编码
    /// </summary>
    public virtual string Code { get; set; }
}
