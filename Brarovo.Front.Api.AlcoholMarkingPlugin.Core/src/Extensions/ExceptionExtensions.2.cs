/*
 * Builds one string from an exception chain by appending each exception's ToString output,
 * separated by two spaces, and recursing into InnerException until it is null.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions
{
    public static class ExceptionExtensions
    {
        public static string ExceptionMessages(this Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            if (exception.InnerException == null)
                return exception.ToString();

            return exception + "  " + ExceptionMessages(exception.InnerException);
        }
    }
}
