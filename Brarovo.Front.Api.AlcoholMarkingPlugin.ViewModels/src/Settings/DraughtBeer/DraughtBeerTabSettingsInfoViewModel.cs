/*
 * Shows draught beer settings in a tab and adds a CloseCommand that runs the closeAction passed
 * in. What closing does is left entirely to the caller.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.DraughtBeer;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.DraughtBeer
{
    public sealed class DraughtBeerTabSettingsInfoViewModel : SettingsInfoViewModel<IDraughtBeerTabSettingsInfoViewModel, IDraughtBeerSettingsViewModel>, IDraughtBeerTabSettingsInfoViewModel
    {
        public DraughtBeerTabSettingsInfoViewModel(IDraughtBeerSettingsViewModel settings, Action closeAction) : base(settings)
        {
            CloseCommand = new Command(closeAction);
        }
        
        public ICommand CloseCommand { get; }
    }
}
