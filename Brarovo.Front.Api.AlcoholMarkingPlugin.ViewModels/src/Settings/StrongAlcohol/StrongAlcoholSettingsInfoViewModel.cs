/*
 * Fixes the generic settings-info window to the strong-alcohol settings, so the base constructor
 * registers this type against IStrongAlcoholSettingsInfoViewModel and Settings holds the given
 * settings model.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.StrongAlcohol
{
    public sealed class StrongAlcoholSettingsInfoViewModel :
        SettingsInfoViewModel<IStrongAlcoholSettingsInfoViewModel, IStrongAlcoholSettingsViewModel>,
        IStrongAlcoholSettingsInfoViewModel
    {
        public StrongAlcoholSettingsInfoViewModel(IStrongAlcoholSettingsViewModel settings) : base(settings) { }
    }
}
