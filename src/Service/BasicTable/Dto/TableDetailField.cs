/*
 * Extends the shared column map with the detail-line columns, giving each a SQL type and a
 * description. It offers the same three lookups over the combined map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norlavo.SYS.Application.Service.BasicTable.Dto
{
    public class TableDetailField : FieldBase
    {

        public const string PlanNum = nameof(PlanNum);

        public const string Num = nameof(Num);

        public const string MainId = nameof(MainId);

        public const string BasicProductId = nameof(BasicProductId);

        /// <summary>
        /// Union compares whole key-value pairs, so a key that repeated a base key with a different
        /// value would pass Union and make ToDictionary throw. With the keys shown, the map holds
        /// the 8 base entries plus these 4.
        /// </summary>
        public static readonly Dictionary<string, (string Type, string Desc)> FieldTypeDic = FieldBaseTypeDic
            .Union(new Dictionary<string, (string Type, string Desc)>
            {
                { PlanNum, ("decimal(18,3)","计划数量") },
                { Num, ("decimal(18,3)","实际入库数量") },
                { MainId, ("bigint(0)","主表Id") },
                { BasicProductId, ("bigint(0)","主表Id") },
            })
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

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
