using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application
{
    public class ExportInput : HelperInput
    {
        /// <summary>
        /// Id集合
        /// </summary>
        public long[] Ids { get; set; }
        /// <summary>
        /// 列
        /// </summary>
        public List<string> Fields { get; set; }

        /// <summary>
        /// 查询条件
        /// </summary>
        public virtual List<Condition_Plus> SearchParameters { get; set; } = new List<Condition_Plus>();
    }


    public class PrintInput : HelperInput
    {
        /// <summary>
        /// 主表Id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 关联打印明细id
        /// </summary>
        public string? DetailIds { get; set; }
    }

    /// <summary>
    /// Shared input for chart, export and print calls; where keys and values are applied as
    /// equality filters.
    /// </summary>
    public class HelperInput
    {
        /// <summary>
        /// 菜单Id
        /// </summary>
        public long MenuId { get; set; }

        /// <summary>
        /// 条数
        /// </summary>
        public int Rows { get; set; }


        /// <summary>
        /// Null, empty or an unknown alias falls back to "ch".
        /// </summary>
        public string? Language { get; set; }

        /// <summary>
        /// 查询条件
        /// </summary>
        public Dictionary<string, string>? where { get; set; }

    }

    public class ImportInput
    {
        /// <summary>
        /// 菜单Id
        /// </summary>
        public long MenuId { get; set; }

        /// <summary>
        /// 导入文件
        /// </summary>
        public IFormFile FileData { get; set; }

    }
    /// <summary>
    /// Input for copying fields from the row chosen in a popup back to the form.
    /// </summary>
    public class PopupDTO
    {
        /// <summary>
        /// 弹窗选择id
        /// </summary>
        public long ChooseId { get; set; }
        /// <summary>
        /// 回写字段
        /// </summary>
        public List<PopupWriteBackDTO> WriteBack { get; set; }
    }
    /// <summary>
    /// Maps a field of the chosen row (From) to the field it fills (To).
    /// </summary>
    public class PopupWriteBackDTO
    {
        public string From { get; set; }
        public string To { get; set; }
    }
}
