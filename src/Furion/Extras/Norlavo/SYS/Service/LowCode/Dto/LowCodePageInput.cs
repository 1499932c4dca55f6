namespace Furion.Extras.Norlavo.SYS.Service.LowCode.Dto;

/// <summary>
/// 低代码模块分页查询
/// </summary>
public class LowCodePageInput : global::Norlavo.SYS.Core.PageInputBase
{
}
