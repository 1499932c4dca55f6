namespace Furion.Extras.Norlavo.SYS.Service.LowCode.Dto;

/// <summary>
/// 新增低代码模块
/// </summary>
public class AddLowCodeInput
{
}
