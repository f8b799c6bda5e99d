/*
 * Exception that is also an ICallerResult and can keep the body of the related document, which
 * stays null when none is given.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;

public sealed class DocumentException : Exception, ICallerResult
{
    public DocumentException(string message, string? documentBody = null) : base(message)
    {
        DocumentBody = documentBody;
    }

    public string? DocumentBody { get; }
}
