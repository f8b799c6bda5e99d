/*
 * Sealed, serializable exception that carries only the message passed to Exception.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    [Serializable]
    public sealed class RecreateChestnyZnakDocumentException : Exception
    {
        /// <summary>
        /// No parameterless constructor exists, so callers must always supply message text.
        /// </summary>
        public RecreateChestnyZnakDocumentException(string message) : base(message) { }
    }
}
