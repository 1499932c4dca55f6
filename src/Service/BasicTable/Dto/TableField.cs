/*
 * Extends the shared column map with the approval, revoke and status columns of Table. A column
 * name can then be turned into its SQL type and description.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlavo.SYS.Application.Service.BasicTable.Dto
{
    public class TableField : FieldBase
    {

        public const string ApproveTime = nameof(ApproveTime);

        public const string ApproveUser = nameof(ApproveUser);

        public const string ApproveUserName = nameof(ApproveUserName);

        public const string AuditStatus = nameof(AuditStatus);

        public const string ApproveMemo = nameof(ApproveMemo);

        public const string RevokeUserId = nameof(RevokeUserId);

        public const string RevokeTime = nameof(RevokeTime);

        public const string RevokeReason = nameof(RevokeReason);

        public const string Status = nameof(Status);

        /// <summary>
        /// Built once, when the type is first used, from the 8 base entries and these 9, 17 in all.
        /// That is why a TableField lookup also finds Id or CreatedTime.
        /// </summary>
        public static readonly Dictionary<string, (string Type, string Desc)> FieldTypeDic = FieldBaseTypeDic
            .Union(new Dictionary<string, (string Type, string Desc)>
            {
                    { ApproveTime, ("datetime(6)","审批时间") },
                    { ApproveUser, ("bigint(0)","审批人Id") },
                    { ApproveUserName, ("varchar(50)","审批人") },
                    { AuditStatus, ("int(0)","审批状态") },
                    { ApproveMemo, ("varchar(255)","审批备注") },
                    { RevokeUserId, ("bigint(0)","撤销人") },
                    { RevokeTime, ("datetime(6)","撤销时间") },
                    { RevokeReason, ("varchar(999)","撤销原因") },
                    { Status, ("int" ,"状态") },

            })
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        /// <summary>
        /// These statics share names with those in FieldBase and are called through the class name.
        /// FieldBase.DicSelectType only sees the 8 base entries, while TableField.DicSelectType
        /// sees all 17; an unknown key gives an empty string.
        /// </summary>
        public static string DicSelectType(string key)
        {
            return FieldTypeDic.FirstOrDefault(x => x.Key == key).Value.Type ?? "";
        }
        public static string DicSelectDesc(string key)
        {
            return FieldTypeDic.FirstOrDefault(x => x.Key == key).Value.Desc ?? "";
        }
        public static (string Type, string Desc) DicSelectValue(string key)
        {
            return FieldTypeDic.FirstOrDefault(x => x.Key == key).Value;
        }

    }

}
