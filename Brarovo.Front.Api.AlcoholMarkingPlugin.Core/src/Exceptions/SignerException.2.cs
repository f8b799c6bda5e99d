/*
 * Sealed exception that takes over another exception's message and inner exception but not that
 * exception itself; a null argument throws NullReferenceException.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class SignerException : Exception
    {
        public SignerException(Exception ex) : base(ex.Message, ex.InnerException)
        {
        }
    }
}
