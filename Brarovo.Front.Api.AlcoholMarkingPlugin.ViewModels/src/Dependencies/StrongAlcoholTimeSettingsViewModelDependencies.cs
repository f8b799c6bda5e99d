/*
 * Provides the strong alcohol time settings view model with the sale by time manager, looked up in
 * the shared container only when Value is first read and cached afterwards.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class StrongAlcoholTimeSettingsViewModelDependencies : IStrongAlcoholTimeSettingsViewModelDependencies
    {
        public StrongAlcoholTimeSettingsViewModelDependencies()
        {
            StrongAlcoholSaleByTimeManager = new Lazy<IStrongAlcoholSaleByTimeManager>(() => ContainerService.Instance.Resolve<IStrongAlcoholSaleByTimeManager>());
        }

        public Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }
    }
}
