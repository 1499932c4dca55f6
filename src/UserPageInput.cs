namespace Norlavo.SYS.Application;

/// <summary>
/// 用户分页查询
/// </summary>
public class UserPageInput : PageInputBase
{
    /// <summary>姓名（模糊）</summary>
    public string Name { get; set; }

    /// <summary>职位Id</summary>
    public long? PosId { get; set; }
}
