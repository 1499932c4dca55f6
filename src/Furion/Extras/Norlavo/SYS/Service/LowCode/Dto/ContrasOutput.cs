namespace Furion.Extras.Norlavo.SYS.Service.LowCode.Dto;

/// <summary>
/// 低代码模块对比结果
/// </summary>
public class ContrasOutput
{
}
