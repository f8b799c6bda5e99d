using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    /// <summary>
    /// Вспомогательный класс для выполнения вызовов операций других плагинов (исключения, общее поведение на
    /// ошибках и т. п.). Фоновые вызовы помечают область через <see cref="BeginBackgroundCalls"/>, чтобы
    /// недоступность чужого плагина не выводилась пользователю, а ошибка версий не спамила уведомлениями (один раз на операцию
    /// — до успешного вызова).
    /// </summary>
    public static class ExternalOperationsCallerHelper
    {
        /// <summary>
        /// Flows with the execution context into awaited continuations and tasks started inside a
        /// scope. Changes made inside a child task do not flow back to its caller.
        /// </summary>
        private static readonly AsyncLocal<bool> IsBackgroundCall = new AsyncLocal<bool>();
        /// <summary>
        /// Names of operations whose background serialization failure has already been logged and
        /// shown. The byte value is never read.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte> BackgroundVersionErrorsReported =
            new ConcurrentDictionary<string, byte>();

        private static IExternalOperationsCallerHelperDependencies _deps;
        /// <summary>
        /// Assigning replaces the dependencies for all later calls. The getter creates the default
        /// set on first use.
        /// </summary>
        internal static IExternalOperationsCallerHelperDependencies Deps
        {
            get
            {
                return _deps ?? (_deps = new ExternalOperationsCallerHelperDependencies());
            }
            set { _deps = value; }
        }

        /// <summary>
        /// Начинает область текущего вызова как фоновую: неудачные вызовы операций не показывают пользователю всплывающих сообщений.
        /// Область действует до явного освобождения возвращённого объекта.
        /// </summary>
        public static IDisposable BeginBackgroundCalls()
        {
            // The previous value is kept so nested scopes work. Disposing an inner scope must not
            // end an outer one.
            var previousValue = IsBackgroundCall.Value;
            IsBackgroundCall.Value = true;
            return new BackgroundCallsScope(previousValue);
        }

        /// <summary>
        /// Вызывает <paramref name="func"/> и обрабатывает возможные ошибки. В случае ошибки сообщение о ней регистрируется в логе,
        /// в случае недоступности плагина или ошибок версий и форматов сообщений — показывается пользователю
        /// (согласно <paramref name="isNotifyUser"/>), в случае успешного вызова возвращается результат.
        /// </summary>
        public static T Execute<T>(Func<T> func, ILogAlcoholMarkingPlugin log, string operationName, bool isNotifyUser = true)
        {
            try
            {
                // Only foreground calls are logged, so background polling does not flood the log.
                if (!IsBackgroundCall.Value)
                {
                    // Информацию о фоновых вызовах регистрировать не нужно
                    log.Info("Calling external operation: " + operationName);
                }
                var result = func();

                // Успешный вызов: сбрасываем отметку о выведенной в фоне ошибке версий по этой операции.
                if (IsBackgroundCall.Value && !BackgroundVersionErrorsReported.IsEmpty)
                {
                    BackgroundVersionErrorsReported.TryRemove(operationName, out _);
                }

                return result;
            }
            catch (ExternalOperationCallingException ex) when (IsBackgroundCall.Value)
            {
                // Version errors keep their original exception so callers can tell them apart from
                // availability problems.
                if (ex.Reason == ExternalOperationCallingExceptionReason.VersionConsistencyError)
                {
                    throw;
                }

                // Фоновый вызов: неудачный вызов внешней операции превращается в ExternalCallException без вывода пользователю
                // сообщения.
                throw new ExternalCallException(GetExternalCallNotificationMessage(ex.Reason), ex);
            }
            catch (ExternalOperationCallingException ex)
            {
                // The user sees the version-consistency text whatever the reason was. The reason
                // appears only in the log.
                log.Error($"ExternalOperationCallingException while calling: {operationName}. Reason: {ex.Reason} {Environment.NewLine}{UIResources.VersionConsistencyError}", ex);
                if (isNotifyUser)
                {
                    Deps.PluginOperations.Value.AddErrorMessage(UIResources.VersionConsistencyError, UIResources.NotificationPluginName);
                }
                else
                {
                    log.Info("The notification about the failed call '" + operationName + "' is not shown: the caller informs the user itself.");
                }

                // Same split as in the background branch. The version error is rethrown as is, and
                // other reasons are wrapped with a reason-specific message.
                if (ex.Reason == ExternalOperationCallingExceptionReason.VersionConsistencyError)
                {
                    throw;
                }

                throw new ExternalCallException(GetExternalCallNotificationMessage(ex.Reason), ex);
            }
            catch (SerializationException ex) when (IsBackgroundCall.Value && !BackgroundVersionErrorsReported.TryAdd(operationName, 0))
            {
                // Фоновый вызов: об ошибке несогласованности версий по этой операции уже сообщалось.
                throw new SerializationException(UIResources.VersionConsistencyError, ex);
            }
            catch (SerializationException ex)
            {
                log.Error("SerializationException while calling: " + operationName + ". " + Environment.NewLine + UIResources.VersionConsistencyError, ex);
                // Serialization failures notify the user whatever isNotifyUser is set to.
                Deps.PluginOperations.Value.AddErrorMessage(UIResources.VersionConsistencyError, UIResources.NotificationPluginName);
                throw new SerializationException(UIResources.VersionConsistencyError, ex);
            }
        }

        /// <summary>
        /// Вызывает действие <paramref name="action"/> и обрабатывает возможные ошибки (см.: <see cref="Execute{T}"/>).
        /// </summary>
        public static void Execute(Action action, ILogAlcoholMarkingPlugin log, string operationName, bool isNotifyUser = true)
        {
            // The action is wrapped in a function returning a dummy 0, so one generic path handles
            // both cases.
            Execute(() =>
            {
                action();
                return 0;
            },
                log,
                operationName,
                isNotifyUser);
        }

        /// <summary>
        /// Отправляет запрос <paramref name="request"/> по внешней операции <paramref name="operationName"/> и возвращает ответ
        /// обёрнутый в <see cref="OperationResultDto{T}"/>.
        /// Если ответ содержит исключение или <see cref="OperationResultDto{T}.Value"/> (равен null) выкидывается соответствующее исключение.
        /// </summary>
        public static TResp CallOk<TReq, TResp>(string operationName, TReq request)
        {
            var pluginOperations = Deps.PluginOperations.Value;
            // Every call goes to the main terminal of the host terminal group.
            var response = pluginOperations.CallExternalOperation<TReq, OperationResultDto<TResp>>(AlcoholMarkingPlugin.ModuleId, "AlcoholMarkingPlugin", operationName, request, pluginOperations.GetHostTerminalsGroup().MainTerminal);

            return response.EnsureSuccess(operationName);
        }

        /// <summary>
        /// То же самое, что предыдущий, но без значения в ответе.
        /// </summary>
        public static void CallOk<TReq>(string operationName, TReq request)
        {
            var pluginOperations = Deps.PluginOperations.Value;
            var response = pluginOperations.CallExternalOperation<TReq, OperationResultDto>(AlcoholMarkingPlugin.ModuleId, "AlcoholMarkingPlugin", operationName, request, pluginOperations.GetHostTerminalsGroup().MainTerminal);

            response.EnsureSuccess(operationName);
        }

        /// <summary>
        /// Вызывает внешнюю операцию и десериализует JSON-ответ в <typeparamref name="TResp"/>.
        /// </summary>
        public static TResp CallJsonOk<TResp>(string operationName, byte[] request = null)
        {
            var pluginOperations = Deps.PluginOperations.Value;
            // A null request is sent as an empty array. A null response is decoded as an empty
            // string.
            var response = pluginOperations.CallExternalOperation(AlcoholMarkingPlugin.ModuleId, "AlcoholMarkingPlugin", operationName, request ?? Array.Empty<byte>(), pluginOperations.GetHostTerminalsGroup().MainTerminal);
            try
            {
                return JsonConverter.DeserializeFromString<TResp>(Encoding.UTF8.GetString(response ?? Array.Empty<byte>()));
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                // Json errors are turned into SerializationException, so Execute handles them like
                // any other format mismatch.
                throw new SerializationException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Only ExecutorNotPresent and OperationNotRegistered reach this method. Execute rethrows
        /// version errors before calling it, and any other reason throws here.
        /// </summary>
        private static string GetExternalCallNotificationMessage(ExternalOperationCallingExceptionReason reason)
        {
            switch (reason)
            {
                case ExternalOperationCallingExceptionReason.ExecutorNotPresent:
                    return UIResources.NetworkProblemError;
                case ExternalOperationCallingExceptionReason.OperationNotRegistered:
                    return string.Join(Environment.NewLine, UIResources.OperationNotRegisteredError, UIResources.VersionConsistencyError);
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }

        private sealed class BackgroundCallsScope : IDisposable
        {
            private readonly bool _previous;
            private bool _isDisposed;

            public BackgroundCallsScope(bool previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                // Dispose can be called more than once. Only the first call restores the value.
                if (_isDisposed) return;
                _isDisposed = true;
                IsBackgroundCall.Value = _previous;
            }
        }
    }
}
