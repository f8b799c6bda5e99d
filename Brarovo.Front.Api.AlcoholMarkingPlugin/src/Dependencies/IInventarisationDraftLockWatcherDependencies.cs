/*
 * Supplies a lazily created logger and inventarisation-draft database operations; neither instance
 * exists until its Value is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public interface IInventarisationDraftLockWatcherDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; }
    }
}
