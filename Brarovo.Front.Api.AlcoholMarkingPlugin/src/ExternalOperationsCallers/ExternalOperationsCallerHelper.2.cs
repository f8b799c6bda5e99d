/*
 * Wraps calls to external plugin operations. Execute runs a call and turns
 * ExternalOperationCallingException into ExternalCallException carrying a localized message.
 * CallOk calls the named AlcoholMarkingPlugin operation on the host group's main terminal and
 * passes the result through EnsureSuccess. The nomenclature caller nests CallOk inside Execute, so
 * both layers apply.
 */
#region Imports

using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Exceptions;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    public static class ExternalOperationsCallerHelper
    {
        #region Public methods

        public static T Execute<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (ExternalOperationCallingException exception)
            {
                // A plugin-reconnected failure is rethrown unchanged instead of being wrapped.
                if (exception.Reason == ExternalOperationCallingExceptionReason.PluginReconnected)
                    throw;

                // Only NetworkProblem and OperationNotFound have messages. Any other reason makes
                // GetNotificationMessage throw ArgumentOutOfRangeException, and that exception
                // propagates instead of the wrapped one.
                throw new ExternalCallException(GetNotificationMessage(exception.Reason, exception.Message), exception);
            }
        }

        public static void Execute(Action action)
        {
            Execute(() =>
                        {
                            action();
                            // The dummy 0 lets the Action overload reuse the Func<T> path, so both
                            // overloads handle exceptions the same way.
                            return 0;
                        });
        }

        public static TResp CallOk<TReq, TResp>(string operationName, TReq request)
        {
            // The plugin id and name identify the target of every call made here.
            const int parsePluginId = 21059501;
            const string pluginName = "AlcoholMarkingPlugin";

            var result =
                PluginContext.Operations.CallExternalOperation<TReq, OperationResultDto<TResp>>(
                    parsePluginId, pluginName, operationName, request, PluginContext.Operations.GetHostTerminalsGroup().MainTerminal);

            // EnsureSuccess, given the operation name, yields the TResp payload that is returned
            // to the caller.
            var result2 = result.EnsureSuccess(operationName);

            return result2;
        }

        /// <summary>
        /// Same call for operations that return no payload; only success is checked.
        /// </summary>
        public static void CallOk<TReq>(string operationName, TReq request)
        {
            const int parsePluginId = 21059501;
            const string pluginName = "AlcoholMarkingPlugin";

            var result =
                PluginContext.Operations.CallExternalOperation<TReq, OperationResultDto>(parsePluginId, pluginName, operationName, request, PluginContext.Operations.GetHostTerminalsGroup().MainTerminal);

            result.EnsureSuccess(operationName);
        }

        #endregion

        #region Private methods

        private static string GetNotificationMessage(ExternalOperationCallingExceptionReason reason, string message)
        {
            switch (reason)
            {
                case ExternalOperationCallingExceptionReason.NetworkProblem:
                    return UIResources.NetworkProblemError;
                case ExternalOperationCallingExceptionReason.OperationNotFound:
                    return UIResources.OperationNotRegisteredError;
                default:
                    throw new ArgumentOutOfRangeException("reason", reason, null);
            }
        }

        #endregion
    }
}
