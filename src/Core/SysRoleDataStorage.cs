namespace Norlavo.SYS.Core;

/// <summary>
/// 角色与仓库的关联
/// </summary>
public class SysRoleDataStorage : EntityBase
{
    /// <summary>角色Id</summary>
    public long SysRoleId { get; set; }

    /// <summary>仓库Id</summary>
    public long SysStorageId { get; set; }
}
