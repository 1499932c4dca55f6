using System;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application.Service.ProjectSoft.Dto
{
    /// <summary>
    /// 项目软件表返回信息
    /// </summary>
    public class SysProjectSoftDto
    {
        /// <summary>
        /// 更新详情
        /// </summary>
        public string UpdateDetail { get; set; }

        /// <summary>
        /// 文件ID
        /// </summary>
        public long? SysFileId { get; set; }

        /// <summary>
        /// 文件Url
        /// </summary>
        public string SysFileUrl { get; set; }

        /// <summary>
        /// 主键
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 应用Key
        /// </summary>
        public string AppKey { get; set; }

        /// <summary>
        /// 应用名称
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreatedTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime? UpdatedTime { get; set; }

        /// <summary>
        /// 创建者Id
        /// </summary>
        public long? CreatedUserId { get; set; }

        /// <summary>
        /// 创建者名称
        /// </summary>
        public string CreatedUserName { get; set; }

        /// <summary>
        /// 修改者Id
        /// </summary>
        public long? UpdatedUserId { get; set; }

        /// <summary>
        /// 修改者名称
        /// </summary>
        public string UpdatedUserName { get; set; }

        /// <summary>
        /// 扩展字段
        /// </summary>
        public string ExtendField { get; set; } = null;

        /// <summary>
        /// 软删除标记
        /// </summary>
        public bool IsDeleted { get; set; } = false;
    }

    /// <summary>
    /// 项目软件历史表返回说明
    /// </summary>
    public class SysProjectSoftHistoryDto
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
        /// 文件Url
        /// </summary>
        public string SysFileUrl { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreatedTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime? UpdatedTime { get; set; }

        /// <summary>
        /// 创建者Id
        /// </summary>
        public long? CreatedUserId { get; set; }

        /// <summary>
        /// 创建者名称
        /// </summary>
        public string CreatedUserName { get; set; }

        /// <summary>
        /// 修改者Id
        /// </summary>
        public long? UpdatedUserId { get; set; }

        /// <summary>
        /// 修改者名称
        /// </summary>
        public string UpdatedUserName { get; set; }

        /// <summary>
        /// 扩展字段
        /// </summary>
        public string ExtendField { get; set; } = null;

        /// <summary>
        /// 软删除标记
        /// </summary>
        public bool IsDeleted { get; set; } = false;

    }
}
