namespace Norlavo.SYS.Core;

/// <summary>
/// 员工的职位
/// </summary>
public class SysEmpPos : EntityTenant
{
    /// <summary>员工Id（用户Id）</summary>
    public long SysEmpId { get; set; }

    /// <summary>职位Id</summary>
    public long SysPosId { get; set; }
}
