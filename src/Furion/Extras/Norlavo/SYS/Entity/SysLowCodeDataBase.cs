/*
 * One field of a low-code module, linked by SysLowCodeId, with its DTO type named as a string.
 */
namespace Furion.Extras.Norlavo.SYS.Entity;

/// <summary>
/// 低代码模块的字段：字段名与其 DTO 类型
/// </summary>
public class SysLowCodeDataBase : global::Norlavo.SYS.Core.EntityBase
{
    public long SysLowCodeId { get; set; }

    public string FieldName { get; set; }

    public string DtoTypeName { get; set; }
}
