namespace Norlavo.SYS.Application;

/// <summary>
/// 修改数据库字段参数
/// </summary>
public class UpdateDbColumnInput
{
}
