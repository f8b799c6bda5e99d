/*
 * Sealed exception, usable as an ICallerResult, that carries a message plus an optional document
 * body; DocumentBody stays null when no body is passed.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class DocumentException : Exception, ICallerResult
    {
        public DocumentException(string message, string documentBody = null) : base(message)
        {
            DocumentBody = documentBody;
        }

        public string DocumentBody { get; }
    }
}
