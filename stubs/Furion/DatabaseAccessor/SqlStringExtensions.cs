// Stand-in for the Furion framework (not served by any registry): raw SQL run straight from the
// SQL text, on the current request's DbContext.
using System.Data;

namespace Furion.DatabaseAccessor.Extensions
{
    public static class SqlStringExtensions
    {
        public static Task<DataTable> SqlQueryAsync(this string sql, params object[] parameters) => Db.GetSqlRepository().SqlQueryAsync(sql, parameters);

        /// <summary>Rows mapped onto T; <paramref name="model"/> gives the named parameters.</summary>
        public static Task<List<T>> SqlQueriesAsync<T>(this string sql, object model) => Db.GetSqlRepository().SqlQueryAsync<T>(sql, model);

        /// <summary>The result as a DataSet of one table.</summary>
        public static async Task<DataSet> SqlQueriesAsync(this string sql, object model)
        {
            var set = new DataSet();
            set.Tables.Add(await Db.GetSqlRepository().SqlQueryAsync(sql, model));
            return set;
        }
    }
}
