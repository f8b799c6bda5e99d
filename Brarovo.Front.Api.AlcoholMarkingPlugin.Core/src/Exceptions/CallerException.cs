/*
 * Exception that also implements ICallerResult, so the same object can be used where a caller
 * result is expected, optionally wrapping the exception that caused it.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class CallerException : Exception, ICallerResult
    {
        public CallerException(string message) : base(message)
        {
        }

        public CallerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
