/*
 * Shows strong alcohol settings in a tab and adds a CloseCommand that runs the closeAction passed
 * in. What closing does is left entirely to the caller.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.StrongAlcohol
{
    public sealed class StrongAlcoholTabSettingsInfoViewModel : SettingsInfoViewModel<IStrongAlcoholTabSettingsInfoViewModel, IStrongAlcoholSettingsViewModel>, IStrongAlcoholTabSettingsInfoViewModel
    {
        public StrongAlcoholTabSettingsInfoViewModel(IStrongAlcoholSettingsViewModel settings, Action closeAction) : base(settings)
        {
            CloseCommand = new Command(closeAction);
        }

        public ICommand CloseCommand { get; }
    }
}
