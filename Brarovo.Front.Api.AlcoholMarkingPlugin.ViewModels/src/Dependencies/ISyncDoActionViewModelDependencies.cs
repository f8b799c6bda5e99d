/*
 * Supplies only the plugin log, deferred through Lazy until Value is first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface ISyncDoActionViewModelDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
