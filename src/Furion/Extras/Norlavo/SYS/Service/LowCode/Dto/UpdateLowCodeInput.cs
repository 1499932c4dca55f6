namespace Furion.Extras.Norlavo.SYS.Service.LowCode.Dto;

/// <summary>
/// 修改低代码模块
/// </summary>
public class UpdateLowCodeInput
{
}
