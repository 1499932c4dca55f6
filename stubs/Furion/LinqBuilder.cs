// Stand-in for the Furion framework (not served by any registry): the conditional Where its callers
// use without a using, so it lives in System.Linq.
using System.Linq.Expressions;

namespace System.Linq
{
    public static class LinqBuilderExtensions
    {
        /// <summary>Applies the predicate only when the condition holds.</summary>
        public static IQueryable<T> Where<T>(this IQueryable<T> source, bool condition, Expression<Func<T, bool>> predicate)
            => condition ? source.Where(predicate) : source;

        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, bool condition, Func<T, bool> predicate)
            => condition ? source.Where(predicate) : source;
    }
}
