/*
 * Converts between exceptions and result objects. TryExecute runs work and turns any thrown
 * exception into a failed OperationResultDto, and EnsureSuccess reverses this by throwing
 * ExternalCallException for a null or failed result. The plain and generic overloads mirror each
 * other.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    internal static class ExternalOperationResultHelpers
    {
        public static OperationResultDto TryExecute(Action action)
        {
            // Every exception type is caught, so nothing escapes; the failure survives only in the
            // result's text fields.
            try
            {
                action();
                return OperationResultDto.Ok();
            }
            catch (Exception ex)
            {
                return OperationResultDto.Fail(ex);
            }
        }

        public static OperationResultDto<T> TryExecute<T>(Func<T> func)
        {
            try
            {
                // func runs inside the try, so an exception it throws yields Fail with Value left
                // at default.
                return OperationResultDto<T>.Ok(func());
            }
            catch (Exception ex)
            {
                return OperationResultDto<T>.Fail(ex);
            }
        }

        public static void EnsureSuccess(OperationResultDto result, string operationName)
        {
            if (result == null)
            {
                throw new ExternalCallException($"External operation '{operationName}' failed: empty result.");
            }

            if (result.Success)
            {
                return;
            }

            // Trim drops the space left when ErrorMessage is null. For an operation named X, the
            // text then ends at "failed:" with nothing after it.
            throw new ExternalCallException(($"External operation '{operationName}' failed: {result.ErrorMessage}").Trim());
        }

        public static T EnsureSuccess<T>(OperationResultDto<T> result, string operationName)
        {
            if (result == null)
            {
                throw new ExternalCallException($"External operation '{operationName}' failed: empty result.");
            }

            if (result.Success)
            {
                return result.Value;
            }

            throw new ExternalCallException(($"External operation '{operationName}' failed: {result.ErrorMessage}").Trim());
        }
    }
}
