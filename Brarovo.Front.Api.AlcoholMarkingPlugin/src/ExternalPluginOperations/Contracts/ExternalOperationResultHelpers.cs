/*
 * Bridges exceptions and result DTOs across the external operation boundary. On the handling side,
 * TryExecute and the guarded variants run the work and turn any thrown exception into a failed
 * OperationResultDto. The guarded variants first check the caller through
 * ExternalOperationCallerGuard. Of the context tuple, only caller and apiVersion are read. On the
 * calling side, EnsureSuccess turns a null or failed result back into an ExternalCallException, or
 * unwraps the value.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    public static class ExternalOperationResultHelpers
    {
        public static OperationResultDto TryExecute(Action action)
        {
            // Every exception becomes a failed result, so nothing propagates to the caller.
            try
            {
                action();
                return OperationResultDto.Ok();
            }
            catch (Exception e)
            {
                return OperationResultDto.Fail(e);
            }
        }

        public static OperationResultDto<T> TryExecute<T>(Func<T> func)
        {
            try
            {
                var result = func();
                return OperationResultDto<T>.Ok(result);
            }
            catch (Exception e)
            {
                return OperationResultDto<T>.Fail(e);
            }
        }

        public static OperationResultDto TryExecuteGuarded<TRequest>(
            (TRequest request, string caller, int apiVersion, Guid terminalId) context,
            string operationName,
            Action action)
        {
            try
            {
                // The guard runs inside the try, so a denied caller yields a failed result just as
                // an error in the action does, and the action never runs.
                ExternalOperationCallerGuard.EnsureCallerAllowed(
                    context.caller,
                    context.apiVersion,
                    operationName);
                action();
                return OperationResultDto.Ok();
            }
            catch (Exception e)
            {
                return OperationResultDto.Fail(e);
            }
        }

        public static OperationResultDto<TValue> TryExecuteGuarded<TRequest, TValue>(
            (TRequest request, string caller, int apiVersion, Guid terminalId) context,
            string operationName,
            Func<TValue> func)
        {
            try
            {
                ExternalOperationCallerGuard.EnsureCallerAllowed(
                    context.caller,
                    context.apiVersion,
                    operationName);
                var result = func();
                return OperationResultDto<TValue>.Ok(result);
            }
            catch (Exception e)
            {
                return OperationResultDto<TValue>.Fail(e);
            }
        }

        public static OperationResultDto TryExecuteGuardedResult<TRequest>(
            (TRequest request, string caller, int apiVersion, Guid terminalId) context,
            string operationName,
            Func<OperationResultDto> func)
        {
            try
            {
                ExternalOperationCallerGuard.EnsureCallerAllowed(
                    context.caller,
                    context.apiVersion,
                    operationName);
                // The result of func is passed through unchanged. Only exceptions thrown by the
                // guard or by func become a Fail result here.
                return func();
            }
            catch (Exception e)
            {
                return OperationResultDto.Fail(e);
            }
        }

        public static byte[] ExecuteGuarded<TRequest>(
            (TRequest request, string caller, int apiVersion, Guid terminalId) context,
            string operationName,
            Func<byte[]> func)
        {
            // Only the guard is wrapped. A denial is rethrown as ExternalOperationFailedException
            // with the same message, while any exception from func propagates as thrown.
            try
            {
                ExternalOperationCallerGuard.EnsureCallerAllowed(
                    context.caller,
                    context.apiVersion,
                    operationName);
            }
            catch (ExternalCallerDeniedException ex)
            {
                throw new ExternalOperationFailedException(ex.Message);
            }

            return func();
        }

        public static void EnsureSuccess(this OperationResultDto result, string operationName)
        {
            // A missing result is treated as a failure, not as success.
            if (result == null)
            {
                throw new ExternalCallException($"External operation '{operationName}' failed: empty result.");
            }

            if (result.Success)
            {
                return;
            }

            // Trim drops the trailing space left when ErrorMessage is empty or null. For example,
            // with operation "SaveConfig" and no message, the text becomes "External operation
            // 'SaveConfig' failed:".
            var errorMessage = $"External operation '{operationName}' failed: {result.ErrorMessage}".Trim();
            throw new ExternalCallException(errorMessage);
        }

        public static T EnsureSuccess<T>(this OperationResultDto<T> result, string operationName)
        {
            if (result == null)
            {
                throw new ExternalCallException($"External operation '{operationName}' failed: empty result.");
            }

            if (result.Success)
            {
                // On success, Value is returned as stored. It is not checked for null.
                return result.Value;
            }

            var errorMessage = $"External operation '{operationName}' failed: {result.ErrorMessage}".Trim();
            throw new ExternalCallException(errorMessage);
        }
    }
}
