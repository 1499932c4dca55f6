namespace Norlavo.SYS.Core;

/// <summary>
/// 批量保存中一行的状态：8 新增、16 修改、32 删除
/// </summary>
public enum RowStatus
{
    Add = 8,
    Edit = 16,
    Delete = 32,
}
