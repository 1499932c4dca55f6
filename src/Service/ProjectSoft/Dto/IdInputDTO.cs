namespace Norlavo.SYS.Application.Service.ProjectSoft.Dto
{
    /// <summary>
    /// Loose request model: nothing here is required, so any string member may arrive null and each
    /// caller fills only what it uses.
    /// </summary>
    public class IdInputDTO
    {
        public string id { get; set; }
        public string emailid { get; set; }

        public string customName { get; set; }
        public string CustomeId { get; set; }
        public string ProjectId { get; set; }
        /// <summary>
        /// 序列号                         
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// 状态码
        /// </summary> 
        public string ConditionCode { get; set; }
        /// <summary>
        /// 修改的IP      可空
        /// </summary> 
        public string UpdateIp { get; set; }
        /// <summary>
        /// 更新类型
        /// </summary> 
        public int Type { get; set; }
        /// <summary>
        /// 客户
        /// </summary>
        public string Customer { get; set; }
        /// <summary>
        /// 项目
        /// </summary>
        public string AppKey { get; set; }
        public string Version { get; set; }    //请求更新版本号
        public string ActivationCode { get; set; } //激活码
        public string AppName { get; set; } //应用名称
        public string TenantIdOrKey { get; set; }   //企业数据库编码，不传默认用配置

    }
}
