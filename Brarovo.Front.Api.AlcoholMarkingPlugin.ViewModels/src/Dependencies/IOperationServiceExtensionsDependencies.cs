/*
 * Supplies only the plugin log, wrapped in Lazy so it is created on first use.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IOperationServiceExtensionsDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
