/*
 * Holds one header record: approval and revoke details, a status, optional supplier and customer
 * links, and the audit columns. Its property names match the constants in TableField and
 * FieldBase.
 */
using System;
using System.Reflection.Metadata;

namespace Norlavo.SYS.Application.Service.BasicTable.Dto
{
    public class Table
    {


        public DateTime? ApproveTime { get; set; }

        public Int64? ApproveUser { get; set; }


        public String? ApproveUserName { get; set; }



        /// <summary>
        /// AuditStatus and Status are non-nullable ints, so a new record starts at 0 for both.
        /// </summary>
        public Int32 AuditStatus { get; set; }



        public String? ApproveMemo { get; set; }


        public Int64? RevokeUserId { get; set; }



        public DateTime? RevokeTime { get; set; }



        public String? RevokeReason { get; set; }



        public Int32 Status { get; set; }

        public Int64? BasicSupplierId { get; set; }

        public Int64? BasicCustomerId { get; set; }

        /// <summary>
        /// Id主键
        /// </summary>
        public Int64 Id { get; set; }



        public DateTime? CreatedTime { get; set; }



        public DateTime? UpdatedTime { get; set; }



        public Int64? CreatedUserId { get; set; }



        public String? CreatedUserName { get; set; }



        public Int64? UpdatedUserId { get; set; }



        /// <summary>
        /// UpdatedUserName starts as an empty string and IsDeleted as false, while the other audit
        /// values start null.
        /// </summary>
        public String UpdatedUserName { get; set; } = "";



        public Boolean IsDeleted { get; set; } = false;
    }
}
