using Furion.DatabaseAccessor;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// (SysLanguage)表输入参数
    /// </summary>
    public class syslanguageSearch : PageInputBase
    {
        /// <summary>
        /// 类型
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// 项目
        /// </summary>
        public virtual string Type { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        public virtual string Mean { get; set; }

                /// <summary>
        /// 备注
        /// </summary>
        public virtual string Remark { get; set; }

    }
}
