using Furion.DatabaseAccessor;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// (SysLanguage)表输入参数
    /// </summary>
	public class syslanguageInput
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

    /// <summary>
    /// 增加(SysLanguage)表输入参数
    /// </summary>
    public class AddsyslanguageInput : syslanguageInput
    {
    }
}
