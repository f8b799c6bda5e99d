/*
 * Holds the id of a created document, which HttpCallService fills from the raw response text
 * rather than from JSON.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results
{
    internal sealed class CreateDocumentResult : ICallerResult
    {
        public Guid Id { get; set; }
    }
}
