/*
 * Repeats an action while it fails with EntityModifiedException, pausing between tries, and
 * rethrows after the last try; other exceptions pass straight through.
 */
using System;
using System.Threading;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal static class RetryHelper
    {
        internal static void ExecuteActionSeveralTimesWhileEntityModifiedException(Action updateAction)
        {
            var currentTry = 0;

            var isCompleted = false;
            do
            {
                try
                {
                    updateAction.Invoke();
                    isCompleted = true;
                }
                catch (EntityModifiedException)
                {
                    // The counter is raised before the check, so the fifth failure rethrows: at
                    // most five tries, 300 ms apart.
                    if (++currentTry >= 5)
                        throw;
                    Thread.Sleep(300);
                }
            } while (!isCompleted);
        }
    }
}
