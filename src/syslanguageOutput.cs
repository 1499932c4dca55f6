using System;
using Furion.DatabaseAccessor;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Filled by Mapster projection, so names must stay aligned with the syslanguage entity.
    /// </summary>
    public class syslanguageOutput
    {
        /// <summary>
        /// 类型
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 项目
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        public string Mean { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }


        /// <summary>
        /// id
        /// </summary>
        public long Id { get; set; }
    }
}
