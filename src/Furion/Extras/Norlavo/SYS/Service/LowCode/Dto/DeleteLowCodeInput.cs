namespace Furion.Extras.Norlavo.SYS.Service.LowCode.Dto;

/// <summary>
/// 删除低代码模块
/// </summary>
public class DeleteLowCodeInput
{
}
