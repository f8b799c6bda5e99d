/*
 * Same shape as CallerExceptionResult: an exception that is also an ICallerResult, told apart only
 * by its type.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results
{
    internal sealed class UnauthorizedExceptionResult: Exception, ICallerResult
    {
        public UnauthorizedExceptionResult(string message) : base(message)
        {
        }
    }
}
