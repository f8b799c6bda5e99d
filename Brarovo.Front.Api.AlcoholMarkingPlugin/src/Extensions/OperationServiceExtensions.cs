/*
 * Gets plugin credentials by authenticating the operation service with the fixed plugin user pin.
 */
#region Imports

using System;
using Brarovo.Front.Api.Exceptions;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions
{
    internal static class OperationServiceExtensions
    {
        #region Constants

        private const string Pin = "PLUGIN_USER_PIN";

        #endregion

        #region Public methods

        public static Brarovo.Front.Api.Data.Security.ICredentials GetCredentials(this IOperationService operationService)
        {
            // A null service throws at once instead of failing inside the authentication call.
            if (operationService == null)
            {
                throw new ArgumentNullException("operationService");
            }

            try
            {
                return operationService.AuthenticateByPin(Pin);
            }
            catch (AuthenticationException)
            {
                // Failed authentication is logged as a warning and then rethrown unchanged, so
                // callers still see AuthenticationException. Other exceptions pass through without
                // logging.
                PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");

                throw;
            }
        }

        #endregion
    }
}
