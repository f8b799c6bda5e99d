/*
 * Serializable result of a call that yields a value: a success flag, the value, and the error
 * message, type and text. Ok and Fail are the factories that ExternalOperationResultHelpers uses.
 */
using System;
using System.Runtime.Serialization;


namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class OperationResultDto<T>
    {
        [DataMember(Order = 1)]
        public bool Success { get; set; }

        [DataMember(Order = 2)]
        public T Value { get; set; }

        [DataMember(Order = 3)]
        public string ErrorMessage { get; set; }
        
        [DataMember(Order = 4)]
        public string ErrorType { get; set; }

        [DataMember(Order = 5)]
        public string ErrorStack { get; set; }

        public static OperationResultDto<T> Ok(T value)
        {
            return new OperationResultDto<T>
            {
                Success = true,
                Value = value
            };
        }

        /// <summary>
        /// ex is read through ?., so Fail(null) gives Success false with all error fields null.
        /// ErrorStack comes from ToString, which includes the message, the stack trace and any
        /// inner exceptions.
        /// </summary>
        public static OperationResultDto<T> Fail(Exception ex)
        {
            return new OperationResultDto<T>
            {
                Success = false,
                Value = default,
                ErrorMessage = ex?.Message,
                ErrorType = ex?.GetType().FullName,
                ErrorStack = ex?.ToString()
            };
        }
    }
}
