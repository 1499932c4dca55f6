using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.Dto
{
    /// <summary>
    /// 系统更改日志输入参数
    /// </summary>
    public class SystemChangeLogInputDto : PageInputBase
    {
        /// <summary>
        /// 表名称
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 源数据
        /// </summary>
        public string SourceData { get; set; }

        /// <summary>
        /// 新增数据数据
        /// </summary>
        public string TargetData { get; set; }

        /// <summary>
        /// 变更类型
        /// </summary>
        public string ChangeType { get; set; }

        /// <summary>
        /// 变更人
        /// </summary>
        public string ChangeUser { get; set; }

        /// <summary>
        /// 变更时间
        /// </summary>
        public string ChangeDate { get; set; }
    }
}
