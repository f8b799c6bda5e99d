/*
 * Wraps draught beer settings in the generic settings-info view model and adds nothing beyond the
 * base constructor.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.DraughtBeer;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.DraughtBeer
{
    public sealed class DraughtBeerSettingsInfoViewModel : SettingsInfoViewModel<IDraughtBeerSettingsInfoViewModel, IDraughtBeerSettingsViewModel>,
        IDraughtBeerSettingsInfoViewModel
    {
        public DraughtBeerSettingsInfoViewModel(IDraughtBeerSettingsViewModel settings) : base(settings)
        {
        }
    }
}
