/*
 * Rebuilds another exception's message and inner exception rather than nesting it; null input
 * throws.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Exceptions
{
    internal sealed class SignerException : Exception
    {
        public SignerException(Exception ex) : base(ex.Message, ex.InnerException) { }
    }
}
