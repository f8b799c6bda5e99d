/*
 * Sealed internal exception carrying only a message, adding no fields or behaviour beyond
 * Exception.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Exceptions
{
    internal sealed class DeleteChestnyZnakDocumentException : Exception
    {
        public DeleteChestnyZnakDocumentException(string message) : base(message)
        {
        }
    }
}
