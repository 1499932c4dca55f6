using Furion.DatabaseAccessor;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Norlavo.SYS.Core;
using Norlavo.SYS.Core.Service;


namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Paging filter for Page. A null or empty field means no filter on that column. Page can also
    /// fill these fields from SearchParameters, matching names without regard to case.
    /// </summary>
    public class sysExeSqlPoolSearch : PageInputBase
    {

        /// <summary>
        /// Sql名称
        /// </summary>
        public virtual string SqlActionName { get; set; }

        /// <summary>
        /// Sql类型，1新增，0修改
        /// </summary>
        public virtual int? SqlType { get; set; }

        /// <summary>
        /// 表名
        /// </summary>
        public virtual string TableName { get; set; }


        /// <summary>
        /// 状态
        /// </summary>
        public virtual int? Status { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public virtual string Remark { get; set; }

        /// <summary>
        /// 所属租户
        /// </summary>
        public virtual long? TenantId { get; set; }


    }


    /// <summary>
    /// FieldSql and WhereSql are lists here, but the entity stores them as JSON text. Add and
    /// Update serialize them after mapping.
    /// </summary>
    public class sysExeSqlPoolInput
    {


        /// <summary>
        /// Sql名称
        /// </summary>
        public virtual string SqlActionName { get; set; }

        /// <summary>
        /// Sql类型，1新增，0修改
        /// </summary>
        public virtual int SqlType { get; set; }

        /// <summary>
        /// 表名脚本
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 属性脚本
        /// </summary>
        public List<SysExeFieldSqlDto> FieldSql { get; set; }

        /// <summary>
        /// 条件脚本
        /// </summary>
        public List<WhereParentData> WhereSql { get; set; }


        /// <summary>
        /// 状态
        /// </summary>
        public virtual int Status { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public virtual string Remark { get; set; }

        /// <summary>
        /// 所属租户
        /// </summary>
        public virtual long TenantId { get; set; }


    }
    /// <summary>
    /// BetweenType joins this group to the next group, and the last group's value is ignored.
    /// GetWhereSql wraps each group in parentheses, e.g. (a AND b) OR (c).
    /// </summary>
    public class WhereParentData
    {
        /// <summary>
        /// 条件与条件运算关系：1-AND，2-OR
        /// </summary>
        public int BetweenType { get; set; }

        /// <summary>
        /// 数据集
        /// </summary>
        public List<SysExeWhereSqlDto> Data { get; set; }
    }
    public class SysExeWhereSqlDto
    {
        /// <summary>
        /// 条件内运算关系：1-AND，2-OR
        /// </summary>
        public int BetweenType { get; set; }
        /// <summary>
        /// 筛选字段名称
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 筛选字段备注
        /// </summary>
        public string FieldRemark { get; set; }

        /// <summary>
        /// 是否是扩展字段
        /// </summary>
        public bool IsExtendField { get; set; }
        /// <summary>
        /// 筛选字段数据类型：1-int，2-string，3-array
        /// </summary>
        public int DataType { get; set; }
        /// <summary>
        /// 筛选数据类型：1-固定值，2-sql
        /// </summary>
        public int JudgeType { get; set; }

        /// <summary>
        /// 判断类型：1-=，2->，3->=，4-&lt;，5-&lt;=，6-in，7-IS NULL，8-IS NOT NULL
        /// </summary>
        public int JudgeSymbol { get; set; }

        /// <summary>
        /// 筛选字段值
        /// </summary>
        public string WhereValue { get; set; }

    }
    /// <summary>
    /// With ValueType 2, FieldValue is replaced by the first value returned by the template's SQL
    /// for the same FieldName. With DataType 3, the value is split on commas and stored as a JSON
    /// array, e.g. "a,b" becomes ["a","b"].
    /// </summary>
    public class SysExeFieldSqlDto
    {
        /// <summary>
        /// 字段名称
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 字段备注
        /// </summary>
        public string FieldRemark { get; set; }
        /// <summary>
        /// 是否是扩展字段
        /// </summary>
        public bool IsExtendField { get; set; }

        /// <summary>
        /// 数据类型：1-int，2-string，3-array
        /// </summary>
        public int DataType { get; set; }

        /// <summary>
        /// 字段赋值类型：1-固定值，2-sql
        /// </summary>
        public int ValueType { get; set; }

        /// <summary>
        /// 字段赋值
        /// </summary>
        public string FieldValue { get; set; }
    }
    public class AddsysExeSqlPoolInput : sysExeSqlPoolInput
    {

    }

    public class DeletesysExeSqlPoolInput : BaseId
    {

    }

    public class UpdatesysExeSqlPoolInput : sysExeSqlPoolInput
    {
        /// <summary>
        /// Update looks up the row by this Id and fails with D1002 when none matches.
        /// </summary>
        [Required(ErrorMessage = "Id主键不能为空")]
        public long Id { get; set; }
    }

    public class QueryesysExeSqlPoolInput : BaseId
    {

    }


    /// <summary>
    /// Id selects the stored template. Items with ValueType or JudgeType 2 take their SQL from the
    /// template, not from this request. GetSql rewrites these lists in place.
    /// </summary>
    public class ExecuteSqlInput 
    {

        /// <summary>
        /// 脚本主键
        /// </summary>
        public long Id { get; set; }


        /// <summary>
        /// 属性脚本
        /// </summary>
        public List<SysExeFieldSqlDto> FieldSql { get; set; }

        /// <summary>
        /// 条件脚本
        /// </summary>
        public List<WhereParentData> WhereSql { get; set; }


    }
}
