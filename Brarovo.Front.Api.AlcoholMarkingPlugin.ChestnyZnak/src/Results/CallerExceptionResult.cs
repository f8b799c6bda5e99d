/*
 * Message-only exception that also implements ICallerResult, so one object can be thrown or
 * handled as a caller result.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results
{
    internal sealed class CallerExceptionResult: Exception, ICallerResult
    {
        public CallerExceptionResult(string message) : base(message)
        {
        }
    }
}
