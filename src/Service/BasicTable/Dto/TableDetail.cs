/*
 * Holds one line of a record: a product, a planned quantity, an actual quantity and a used
 * quantity, plus the audit columns.
 */
using System;
using System.Reflection.Metadata;

namespace Norlavo.SYS.Application.Service.BasicTable.Dto
{
    public class TableDetail
    {
        /// <summary>
        /// Id主键
        /// </summary>
        public Int64 Id { get; set; }


        public Int64? BasicProductId { get; set; }



        public decimal Num { get; set; }

        public decimal PlanNum { get; set; }

        /// <summary>
        /// UsedNum starts at 0 and, unlike Num and PlanNum, has no entry in TableDetailField's type
        /// map.
        /// </summary>
        public decimal UsedNum { get; set; } = 0;


        public DateTime? CreatedTime { get; set; }



        public DateTime? UpdatedTime { get; set; }



        public Int64? CreatedUserId { get; set; }



        public String? CreatedUserName { get; set; }



        public Int64? UpdatedUserId { get; set; }



        public String UpdatedUserName { get; set; } = "";



        public Boolean IsDeleted { get; set; } = false;

    }

}
