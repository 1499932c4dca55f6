namespace Norlavo.SYS.Core;

/// <summary>
/// 业务对象与文件的关联
/// </summary>
public class SysFileObject : EntityTenant
{
    /// <summary>对象类型（FileObjectType）</summary>
    public int ObjectType { get; set; }

    /// <summary>业务对象Id</summary>
    public long ObjectId { get; set; }

    /// <summary>文件Id</summary>
    public long SysFileId { get; set; }
}
