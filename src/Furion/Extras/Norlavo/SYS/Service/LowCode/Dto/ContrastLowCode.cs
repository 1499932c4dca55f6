namespace Furion.Extras.Norlavo.SYS.Service.LowCode.Dto;

/// <summary>
/// 低代码模块对比参数
/// </summary>
public class ContrastLowCode
{
}
