/*
 * MVC filter that turns invalid model state and unhandled action exceptions into the same failure
 * envelope. OnActionExecuting sets a result before the action runs when binding or validation
 * failed, which stops the action. OnException picks the status, logs only exceptions that are not
 * friendly ones, and marks the exception handled so that it does not propagate and the error
 * result is written instead.
 */
using Furion.FriendlyException;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace Norlavo.SYS.Core;

/// <summary>
/// 错误结果：验证错误与 Oops.Bah 为 400，其它异常为 500，内容为 XnRestfulResult{Code, Success = false, Message}
/// </summary>
public class XnRestfulResultFilter : IActionFilter, IExceptionFilter
{
    private readonly ILogger<XnRestfulResultFilter> _logger;

    public XnRestfulResultFilter(ILogger<XnRestfulResultFilter> logger) => _logger = logger;

    public void OnActionExecuting(ActionExecutingContext context)
    {
        if (context.ModelState.IsValid) return;
        // Each error's own message is used, or its exception's message when that is blank. Two
        // errors give "A; B".
        var messages = context.ModelState.Values.SelectMany(v => v.Errors)
            .Select(e => string.IsNullOrEmpty(e.ErrorMessage) ? e.Exception?.Message : e.ErrorMessage);
        context.Result = Error(StatusCodes.Status400BadRequest, string.Join("; ", messages));
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
    }

    public void OnException(ExceptionContext context)
    {
        var exception = context.Exception;
        // Only an AppFriendlyException flagged as a validation error gets 400. Every other
        // exception, friendly or not, gets 500.
        var status = exception is AppFriendlyException { ValidationException: true } ? StatusCodes.Status400BadRequest : StatusCodes.Status500InternalServerError;
        // Friendly exceptions are not logged; all others are logged with the request path.
        if (exception is not AppFriendlyException) _logger.LogError(exception, "{Path}", context.HttpContext.Request.Path);
        context.Result = Error(status, exception.Message);
        context.ExceptionHandled = true;
    }

    /// <summary>
    /// The status appears both as Code in the body and as the HTTP status code.
    /// </summary>
    private static ObjectResult Error(int status, string message)
        => new(new XnRestfulResult<object> { Code = status, Success = false, Message = message }) { StatusCode = status };
}
