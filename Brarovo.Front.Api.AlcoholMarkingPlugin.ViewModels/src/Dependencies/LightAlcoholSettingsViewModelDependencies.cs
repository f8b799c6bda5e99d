/*
 * Provides the light alcohol settings view model with keg tap and amount database operations,
 * resolved from the shared container on the first read of Value and cached afterwards.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class LightAlcoholSettingsViewModelDependencies : ILightAlcoholSettingsViewModelDependencies
    {
        public LightAlcoholSettingsViewModelDependencies()
        {
            KegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
        }

        public Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
    }
}
