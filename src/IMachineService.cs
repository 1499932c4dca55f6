namespace Norlavo.SYS.Application
{
    /// <summary>
    /// All three calls return dynamic, so the fields depend on the implementation and host.
    /// </summary>
    public interface IMachineService
    {
        /// <summary>
        /// 机器编码
        /// </summary>
        /// <returns></returns>
        Task<dynamic> GetMachineBaseInfo();

        /// <summary>
        /// 获取硬件使用信息
        /// </summary>
        /// <returns></returns>
        Task<dynamic> GetMachineUseInfo();

        /// <summary>
        /// 获取机器网络信息
        /// </summary>
        /// <returns></returns>
        Task<dynamic> GetMachineNetWorkInfo();
    }
}
