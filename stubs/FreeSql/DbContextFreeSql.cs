// Stand-in for FreeSql (not served by any registry): the log store over the program's database. Each
// call works on a DbContext of its own, so log rows do not wait for (or roll back with) the request.
using System.Data.Common;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;

namespace FreeSql
{
    public class DbContextFreeSql : IFreeSql
    {
        private readonly Func<DbContext> _createContext;

        /// <param name="createContext">Makes a new DbContext whose model holds the log entities.</param>
        public DbContextFreeSql(Func<DbContext> createContext) => _createContext = createContext;

        public ISelect<T> Select<T>() where T : class => new Select<T>(_createContext);

        public IInsert<T> Insert<T>(T source) where T : class => new Insert<T>(_createContext, source);
    }

    internal sealed class Insert<T> : IInsert<T> where T : class
    {
        private readonly Func<DbContext> _createContext;
        private readonly T _source;

        public Insert(Func<DbContext> createContext, T source)
        {
            _createContext = createContext;
            _source = source;
        }

        public async Task<int> ExecuteAffrowsAsync()
        {
            await using var context = _createContext();
            context.Add(_source);
            return await context.SaveChangesAsync();
        }
    }

    internal sealed class Select<T> : ISelect<T> where T : class
    {
        private readonly Func<DbContext> _createContext;
        private readonly List<string> _sqlConditions = new();
        private readonly List<(string Name, object Value)> _parameters = new();
        private readonly List<Expression<Func<T, bool>>> _conditions = new();
        private Func<IQueryable<T>, IQueryable<T>> _order = q => q;
        private int _pageNumber;
        private int _pageSize;

        public Select(Func<DbContext> createContext) => _createContext = createContext;

        public ISelect<T> Where(string sql, object parms = null)
        {
            var prefix = $"w{_sqlConditions.Count}_";
            var values = parms switch
            {
                null => new Dictionary<string, object>(),
                IDictionary<string, object> dictionary => dictionary,
                _ => parms.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(parms)),
            };
            _sqlConditions.Add(Regex.Replace(sql, @"@(\w+)", m => values.ContainsKey(m.Groups[1].Value) ? "@" + prefix + m.Groups[1].Value : m.Value));
            _parameters.AddRange(values.Select(v => (prefix + v.Key, v.Value)));
            return this;
        }

        public ISelect<T> WhereIf(bool condition, Expression<Func<T, bool>> exp)
        {
            if (condition) _conditions.Add(exp);
            return this;
        }

        public ISelect<T> Count(out long count)
        {
            using var context = _createContext();
            count = Query(context).LongCount();
            return this;
        }

        public ISelect<T> Page(int pageNumber, int pageSize)
        {
            _pageNumber = pageNumber;
            _pageSize = pageSize;
            return this;
        }

        public ISelect<T> OrderByDescending<TMember>(Expression<Func<T, TMember>> column)
        {
            // Each call replaces the earlier ordering in this stub, whereas FreeSql appends every
            // OrderBy or OrderByDescending call as a further sort column.
            _order = q => q.OrderByDescending(column);
            return this;
        }

        public async Task<List<T>> ToListAsync()
        {
            await using var context = _createContext();
            var query = _order(Query(context));
            if (_pageSize > 0) query = query.Skip(Math.Max(_pageNumber - 1, 0) * _pageSize).Take(_pageSize);
            return await query.ToListAsync();
        }

        private IQueryable<T> Query(DbContext context)
        {
            var query = context.Set<T>().AsNoTracking();
            if (_sqlConditions.Count > 0)
            {
                var table = context.Model.FindEntityType(typeof(T))!.GetTableName();
                var sql = $"SELECT * FROM `{table}` WHERE " + string.Join(" AND ", _sqlConditions.Select(c => $"({c})"));
                var command = context.Database.GetDbConnection().CreateCommand();
                var parameters = _parameters.Select(p =>
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@" + p.Name;
                    parameter.Value = p.Value ?? DBNull.Value;
                    return (object)parameter;
                }).ToArray();
                query = context.Set<T>().FromSqlRaw(sql, parameters).AsNoTracking();
            }
            return _conditions.Aggregate(query, (q, c) => q.Where(c));
        }
    }
}
