using System;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;

public static class MainTerminalConnectionHelper
{
    /// <summary>
    /// True when the exception, or one it wraps, is a call of the main terminal's external
    /// operation that failed because the main terminal could not be reached.
    /// </summary>
    public static bool IsMainTerminalUnavailable(Exception exception)
    {
        for (var e = exception; e != null; e = e.InnerException)
        {
            if (e is ExternalOperationCallingException { Reason: ExternalOperationCallingExceptionReason.ExecutorNotPresent })
                return true;
        }

        return false;
    }
}
