namespace Norlavo.SYS.Application;

/// <summary>
/// Selector query input; the name is the only field it carries.
/// </summary>
public class UserSelectorInput
{
    /// <summary>
    /// 姓名
    /// </summary>
    public string Name { get; set; }
}
