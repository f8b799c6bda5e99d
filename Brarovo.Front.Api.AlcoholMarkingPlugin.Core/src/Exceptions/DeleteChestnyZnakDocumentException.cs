/*
 * Sealed, serializable exception type that adds no fields or behaviour to Exception.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    [Serializable]
    public sealed class DeleteChestnyZnakDocumentException : Exception
    {
        /// <summary>
        /// The only constructor, so every instance must be given a message.
        /// </summary>
        public DeleteChestnyZnakDocumentException(string message) : base(message) { }
    }
}
