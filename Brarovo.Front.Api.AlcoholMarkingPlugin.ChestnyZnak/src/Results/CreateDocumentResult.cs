using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results
{
    /// <summary>
    /// Object, which is returned by CreateDocument request.
    /// </summary>
    public sealed class CreateDocumentResult : ICallerResult
    {
        /// <summary>
        /// Id of created document.
        /// </summary>
        public Guid Id { get; set; }
    }
}
