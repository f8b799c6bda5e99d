/*
 * Sealed exception requiring a message that also implements ICallerResult, so it can stand in as a
 * caller result.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class UnauthorizedException : Exception, ICallerResult
    {
        public UnauthorizedException(string message) : base(message)
        {
        }
    }
}
