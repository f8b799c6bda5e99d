using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    /// <summary>
    /// A call of the main terminal's external operation failed or returned a failed result.
    /// </summary>
    public sealed class ExternalCallException : Exception
    {
        public ExternalCallException(string message) : base(message)
        {
        }

        public ExternalCallException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
