namespace Norlavo.SYS.Application;
    /// <summary>
    /// 修改应用状态参数
    /// </summary>
    public class ChangeUserAppStatusInput : BaseId
    {
        /// <summary>
        /// 状态
        /// </summary>
        public CommonStatus Status { get; set; }
    }
