/*
 * Parent of SysDictData rows, identified by Code, with its own Sort and Status.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 字典类型
/// </summary>
public class SysDictType : EntityTenant
{
    public string Name { get; set; }

    public string Code { get; set; }

    public int Sort { get; set; }

    public CommonStatus Status { get; set; }
}
