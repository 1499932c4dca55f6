// Stand-in for the Furion framework (not served by any registry): raw SQL on a locator's connection,
// inside the request's transaction when there is one.
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Furion.DatabaseAccessor
{
    public interface ISqlRepository
    {
        DataTable SqlQuery(string sql, params object[] parameters);

        Task<DataTable> SqlQueryAsync(string sql, params object[] parameters);

        Task<List<T>> SqlQueryAsync<T>(string sql, params object[] parameters);

        int SqlNonQuery(string sql, params object[] parameters);

        Task<int> SqlNonQueryAsync(string sql, params object[] parameters);

        Task<T> SqlScalarAsync<T>(string sql, params object[] parameters);
    }

    public interface ISqlRepository<TDbContextLocator> : ISqlRepository where TDbContextLocator : class, IDbContextLocator { }

    /// <summary>
    /// Parameters: <see cref="DbParameter"/>s as they are; a dictionary or an object gives named
    /// values (@Name); any other value is bound by position as @p0, @p1 ...
    /// Rows map onto a type by column name, ignoring case; a simple type takes the first column.
    /// </summary>
    public class SqlRepository : ISqlRepository
    {
        public SqlRepository(DbContext context) => Context = context;

        public DbContext Context { get; }

        public DataTable SqlQuery(string sql, params object[] parameters) => SqlQueryAsync(sql, parameters).GetAwaiter().GetResult();

        public async Task<DataTable> SqlQueryAsync(string sql, params object[] parameters)
        {
            await using var command = await CreateCommandAsync(sql, parameters);
            await using var reader = await command.ExecuteReaderAsync();
            var table = new DataTable();
            table.Load(reader);
            return table;
        }

        public async Task<List<T>> SqlQueryAsync<T>(string sql, params object[] parameters)
        {
            var table = await SqlQueryAsync(sql, parameters);
            return table.Rows.Cast<DataRow>().Select(MapRow<T>).ToList();
        }

        public int SqlNonQuery(string sql, params object[] parameters) => SqlNonQueryAsync(sql, parameters).GetAwaiter().GetResult();

        public async Task<int> SqlNonQueryAsync(string sql, params object[] parameters)
        {
            await using var command = await CreateCommandAsync(sql, parameters);
            return await command.ExecuteNonQueryAsync();
        }

        public async Task<T> SqlScalarAsync<T>(string sql, params object[] parameters)
        {
            await using var command = await CreateCommandAsync(sql, parameters);
            return (T)ChangeType(await command.ExecuteScalarAsync(), typeof(T));
        }

        private async Task<DbCommand> CreateCommandAsync(string sql, object[] parameters)
        {
            var connection = Context.Database.GetDbConnection();
            if (connection.State != ConnectionState.Open) await Context.Database.OpenConnectionAsync();
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = Context.Database.CurrentTransaction?.GetDbTransaction();
            var position = 0;
            foreach (var value in parameters ?? Array.Empty<object>())
            {
                switch (value)
                {
                    case DbParameter parameter:
                        command.Parameters.Add(parameter);
                        break;
                    case IDictionary dictionary:
                        foreach (DictionaryEntry item in dictionary) AddParameter(command, item.Key.ToString(), item.Value);
                        break;
                    case not null when !IsSimple(value.GetType()):
                        foreach (var property in value.GetType().GetProperties()) AddParameter(command, property.Name, property.GetValue(value));
                        break;
                    default:
                        AddParameter(command, "p" + position++, value);
                        break;
                }
            }
            return command;
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name.StartsWith('@') ? name : "@" + name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                   || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static T MapRow<T>(DataRow row)
        {
            if (IsSimple(typeof(T))) return (T)ChangeType(row[0], typeof(T));
            var item = Activator.CreateInstance<T>();
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                var column = row.Table.Columns.Cast<DataColumn>().FirstOrDefault(c => string.Equals(c.ColumnName, property.Name, StringComparison.OrdinalIgnoreCase));
                if (column != null) property.SetValue(item, ChangeType(row[column], property.PropertyType));
            }
            return item;
        }

        internal static object ChangeType(object value, Type type)
        {
            if (type == typeof(object)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(bool) && value is string text) return text.Equals("YES", StringComparison.OrdinalIgnoreCase) || text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (target.IsEnum) return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target)));
            if (target == typeof(Guid)) return Guid.Parse(value.ToString());
            return Convert.ChangeType(value, target);
        }
    }

    public class SqlRepository<TDbContextLocator> : SqlRepository, ISqlRepository<TDbContextLocator> where TDbContextLocator : class, IDbContextLocator
    {
        public SqlRepository(DbContext context) : base(context) { }
    }
}
