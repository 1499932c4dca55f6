/*
 * Maps each DataTable row to a new T, copying values into writable public properties named like
 * columns and converting them to each property's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;

namespace Norlavo.SYS.Application
{
    /// <summary>
    /// DataTable转换成实体类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ModelConvertHelper<T> where T : new()//定义一个泛型类
    {
        /// <summary>
        /// DataTable转换成实体类
        /// </summary>
        /// <param name="dt">源table</param>
        /// <returns></returns>
        public static List<T> ConvertToModel(DataTable dt)
        {
            List<T> list = new List<T>(); // 定义集合   

            // An empty table yields an empty list.
            foreach (DataRow row in dt.Rows)
            {
                T entity = new T();

                var infoArray = entity.GetType().GetProperties();

                foreach (var item in infoArray)
                {
                    string name = item.Name;

                    // Properties with no matching column keep their constructor values.
                    if (!dt.Columns.Contains(name))
                    {
                        continue;
                    }

                    if (!item.CanWrite)
                    {
                        continue;
                    }

                    object value = row[name];

                    // DBNull also leaves the constructor value; Nullable types convert to their
                    // underlying type, so Int64 5 becomes int 5 for an int? property, and a failed
                    // conversion throws.
                    if (value != DBNull.Value)
                        item.SetValue(entity, Convert.ChangeType(value, System.Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType), null);
                }
                list.Add(entity);
            }
            return list;

        }
    }
}
