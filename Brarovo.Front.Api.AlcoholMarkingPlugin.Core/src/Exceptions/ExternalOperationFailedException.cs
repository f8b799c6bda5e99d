using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    /// <summary>
    /// An external operation was refused on the terminal that serves it.
    /// </summary>
    public sealed class ExternalOperationFailedException : Exception
    {
        public ExternalOperationFailedException(string message) : base(message)
        {
        }
    }
}
