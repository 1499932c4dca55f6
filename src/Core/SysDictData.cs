/*
 * Each item belongs to one SysDictType through TypeId and carries its own Sort and Status.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 字典值：Value 为显示的文字，Code 为存储的编码
/// </summary>
public class SysDictData : EntityTenant
{
    /// <summary>字典类型Id</summary>
    public long TypeId { get; set; }

    public string Value { get; set; }

    public string Code { get; set; }

    public int Sort { get; set; }

    public CommonStatus Status { get; set; }
}
