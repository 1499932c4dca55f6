// Stand-in for the Furion framework (not served by any registry): friendly exceptions and error codes.
using System.Reflection;

namespace Furion.FriendlyException
{
    /// <summary>An error meant for the caller: its message, its code and whether it is a validation error.</summary>
    public class AppFriendlyException : Exception
    {
        public AppFriendlyException(string message, object errorCode, bool validationException = false) : base(message)
        {
            ErrorCode = errorCode;
            ValidationException = validationException;
        }

        public object ErrorCode { get; }

        /// <summary>True for <see cref="Oops.Bah(string, object[])"/>: answered with 400.</summary>
        public bool ValidationException { get; }
    }

    /// <summary>Marks an enum whose items are error codes.</summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class ErrorCodeTypeAttribute : Attribute { }

    /// <summary>The message of one error code; it may hold {0}-style placeholders.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ErrorCodeItemMetadataAttribute : Attribute
    {
        public ErrorCodeItemMetadataAttribute(string errorMessage, params object[] args)
        {
            ErrorMessage = errorMessage;
            Args = args;
        }

        public string ErrorMessage { get; }

        public object[] Args { get; }
    }

    public static class Oops
    {
        /// <summary>A business error from a message (with format arguments) or an error-code enum item.</summary>
        public static AppFriendlyException Oh(object errorMessageOrCode, params object[] args)
            => new(Message(errorMessageOrCode, args), errorMessageOrCode is Enum ? errorMessageOrCode : null);

        /// <summary>A validation error: answered with 400.</summary>
        public static AppFriendlyException Bah(object errorMessageOrCode, params object[] args)
            => new(Message(errorMessageOrCode, args), errorMessageOrCode is Enum ? errorMessageOrCode : null, true);

        private static string Message(object errorMessageOrCode, object[] args)
        {
            var text = errorMessageOrCode?.ToString() ?? string.Empty;
            if (errorMessageOrCode is Enum code)
            {
                var meta = code.GetType().GetField(code.ToString())?.GetCustomAttribute<ErrorCodeItemMetadataAttribute>();
                if (meta != null) text = meta.ErrorMessage;
                if (args == null || args.Length == 0) args = meta?.Args;
            }
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
