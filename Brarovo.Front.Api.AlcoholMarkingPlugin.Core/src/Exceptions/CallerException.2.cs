/*
 * Sealed exception requiring a message that also implements ICallerResult, so it can be used
 * wherever a caller result is expected.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class CallerException : Exception, ICallerResult
    {
        public CallerException(string message) : base(message)
        {
        }
    }
}
