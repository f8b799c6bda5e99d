/*
 * Serializable result of a call with no return value, holding a success flag and the error
 * message, type and text. Its member orders differ from the generic version because it has no
 * Value member.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class OperationResultDto
    {
        [DataMember(Order = 1)]
        public bool Success { get; set; }

        [DataMember(Order = 2)]
        public string ErrorMessage { get; set; }

        [DataMember(Order = 3)]
        public string ErrorType { get; set; }

        [DataMember(Order = 4)]
        public string ErrorStack { get; set; }

        /// <summary>
        /// Ok leaves all three error fields null, and so does Fail(null), so only Success tells the
        /// outcomes apart.
        /// </summary>
        public static OperationResultDto Ok()
        {
            return new OperationResultDto
            {
                Success = true
            };
        }

        public static OperationResultDto Fail(Exception ex)
        {
            return new OperationResultDto
            {
                Success = false,
                ErrorMessage = ex?.Message,
                ErrorType = ex?.GetType().FullName,
                ErrorStack = ex?.ToString()
            };
        }
    }
}
