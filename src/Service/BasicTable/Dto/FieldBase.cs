/*
 * Maps the audit columns that the basic tables share to a SQL type and a Chinese description. The
 * three Dic lookup methods read that map, and TableField and TableDetailField build larger maps on
 * top of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlavo.SYS.Application.Service.BasicTable.Dto
{
    /// <summary>
    /// 字段枚举基类
    /// </summary>
    public class FieldBase
    {

        /// <summary>
        /// Each constant is set with nameof, so its value is its own name: Id holds "Id". These
        /// names are the keys of FieldBaseTypeDic.
        /// </summary>
        public const string Id = nameof(Id);

        public const string UpdatedTime = nameof(UpdatedTime);

        public const string UpdatedUserName = nameof(UpdatedUserName);

        public const string UpdatedUserId = nameof(UpdatedUserId);

        public const string CreatedTime = nameof(CreatedTime);

        public const string CreatedUserId = nameof(CreatedUserId);

        public const string CreatedUserName = nameof(CreatedUserName);

        public const string IsDeleted = nameof(IsDeleted);

        public static readonly Dictionary<string, (string Type, string Desc)> FieldBaseTypeDic = new Dictionary<string, (string Type, string Desc)>
        {
            { Id, ("bigint(0)","Id主键") },
            { UpdatedTime, ("datetime(6)","修改时间") },
            { UpdatedUserName, ("varchar(50)","修改者名称") },
            { UpdatedUserId, ("bigint(0)","修改者Id") },
            { CreatedTime, ("datetime(6)","创建时间") },
            { CreatedUserName, ("varchar(50)","创建者名称") },
            { CreatedUserId, ("bigint(0)","创建者Id") },
            { IsDeleted, ("tinyint(1)","软删除标记") },

        };


        public static string DicSelectType(string key)
        {
            // FirstOrDefault on an unknown key yields a default pair whose tuple holds nulls, so
            // ?? turns the null Type into an empty string. DicSelectValue has no such fallback and
            // returns (null, null).
            return FieldBaseTypeDic.FirstOrDefault(x => x.Key == key).Value.Type ?? "";
        }

        public static string DicSelectDesc(string key)
        {
            return FieldBaseTypeDic.FirstOrDefault(x => x.Key == key).Value.Desc ?? "";
        }

        public static (string Type, string Desc) DicSelectValue(string key)
        {
            return FieldBaseTypeDic.FirstOrDefault(x => x.Key == key).Value;
        }
    }

}
