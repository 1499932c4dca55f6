namespace Norlavo.SYS.Application;

/// <summary>
/// 删除数据库字段参数
/// </summary>
public class DeleteDbColumnInput
{
}
