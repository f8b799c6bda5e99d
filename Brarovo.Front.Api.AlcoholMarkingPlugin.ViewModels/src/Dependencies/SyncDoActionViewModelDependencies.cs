/*
 * Fills the log dependency with a Lazy that asks the shared ContainerService for the logger only
 * on the first Value read, not at construction.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class SyncDoActionViewModelDependencies: ISyncDoActionViewModelDependencies
    {
        public SyncDoActionViewModelDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
