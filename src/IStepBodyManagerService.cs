namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 步骤内容接口
    /// </summary>
    public interface IStepBodyManagerService
    {
        /// <summary>
        /// 获取节点并创建
        /// </summary>
        /// <returns></returns>
        public List<StepBodyDefinition> BuildStepBodyAsync();

        /// <summary>
        /// 获取节点
        /// </summary>
        /// <returns></returns>
        public List<StepBodyDefinition> GetStepBody();
    }
}
