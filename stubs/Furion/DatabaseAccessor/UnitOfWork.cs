// Stand-in for the Furion framework (not served by any registry): the unit of work of each request.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.DatabaseAccessor
{
    /// <summary>Runs the action in one database transaction, committed when it ends without an error.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UnitOfWorkAttribute : Attribute
    {
        public UnitOfWorkAttribute() { }

        public UnitOfWorkAttribute(bool ensureTransaction) => EnsureTransaction = ensureTransaction;

        public bool EnsureTransaction { get; set; } = true;

        /// <summary>
        /// Kept for its callers. The transaction is the request DbContext's own: every locator shares
        /// its one connection, so no distributed transaction is needed.
        /// </summary>
        public bool UseAmbientTransaction { get; set; }
    }

    /// <summary>
    /// Saves the request's DbContext when an action ends without an exception, and wraps actions
    /// marked <see cref="UnitOfWorkAttribute"/> in a transaction.
    /// </summary>
    internal sealed class UnitOfWorkFilter : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var method = (context.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo;
            var unitOfWork = method?.GetCustomAttributes(typeof(UnitOfWorkAttribute), true).Cast<UnitOfWorkAttribute>().FirstOrDefault();
            var db = context.HttpContext.RequestServices.GetRequiredService<DbContext>();
            var transaction = unitOfWork?.EnsureTransaction == true && db.Database.CurrentTransaction == null
                ? await db.Database.BeginTransactionAsync() : null;
            try
            {
                var executed = await next();
                if (executed.Exception != null && !executed.ExceptionHandled) return;
                if (db.ChangeTracker.HasChanges()) await db.SaveChangesAsync();
                if (transaction != null) await transaction.CommitAsync();
            }
            finally
            {
                if (transaction != null) await transaction.DisposeAsync();
            }
        }
    }
}
