namespace Norlavo.SYS.Application;

/// <summary>
/// 工作流步骤定义
/// </summary>
public class StepBodyDefinition
{
}
