// Stand-in for FreeSql (not served by any registry): the log store's query and insert calls its
// callers make, over the program's database through EF Core.
using System.Linq.Expressions;
using FreeSql;

/// <summary>The log store.</summary>
public interface IFreeSql
{
    ISelect<T> Select<T>() where T : class;

    IInsert<T> Insert<T>(T source) where T : class;
}

namespace FreeSql
{
    /// <summary>A query: raw SQL conditions and expression conditions, all AND-ed.</summary>
    public interface ISelect<T1> where T1 : class
    {
        /// <summary>
        /// A raw SQL condition; its @names are bound from the anonymous object or dictionary
        /// <paramref name="parms"/>, and are the condition's own: another condition may use the same names.
        /// </summary>
        ISelect<T1> Where(string sql, object parms = null);

        ISelect<T1> WhereIf(bool condition, Expression<Func<T1, bool>> exp);

        /// <summary>Counts the rows the conditions select, at once.</summary>
        ISelect<T1> Count(out long count);

        /// <summary>Page <paramref name="pageNumber"/> (from 1) of <paramref name="pageSize"/> rows.</summary>
        ISelect<T1> Page(int pageNumber, int pageSize);

        ISelect<T1> OrderByDescending<TMember>(Expression<Func<T1, TMember>> column);

        Task<List<T1>> ToListAsync();
    }

    public interface IInsert<T1> where T1 : class
    {
        Task<int> ExecuteAffrowsAsync();
    }
}
