using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    /// <summary>
    /// Проксирует регистрацию и дерегистрацию обработчиков внешних операций
    /// </summary>
    public interface IExternalOperationsRegistrar
    {
        /// <inheritdoc cref="PluginExternalOperationExtension.RegisterExternalOperationMessagePack"/>
        IDisposable RegisterExternalOperation<TRequest, TResponse>(
            string serviceName,
            string operationName,
            Func<(TRequest request,
                string userSessionId,
                int timeoutMs,
                Guid executionId),
                TResponse> callback,
            IReadOnlyCollection<Type>? jsonUnknownTypes = null);

        /// <inheritdoc cref="PluginExternalOperationExtension.RegisterExternalOperationMessagePack"/>
        IDisposable RegisterExternalOperation(
            string serviceName,
            string operationName,
            Func<(byte[] request,
                string userSessionId,
                int timeoutMs,
                Guid executionId),
                byte[]> callback);
    }
}
