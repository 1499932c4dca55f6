using System;

namespace Norlavo.SYS.Application.Service.ProjectSoft.Input
{
    /// <summary>
    /// 项目软件历史表输入参数
    /// </summary>
    public class SysProjectSoftHistoryInput: PageInputBase
    {
        /// <summary>
        /// 主键
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 项目软件ID
        /// </summary>
        public long SysProjectSoftId { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 更新详情
        /// </summary>
        public string UpdateDetail { get; set; }

        /// <summary>
        /// 累计下载量
        /// </summary>
        public int DownAount { get; set; }

        /// <summary>
        /// 安装包
        /// </summary>
        public long? SysFileId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

    }
}
