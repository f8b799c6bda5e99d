/*
 * Shows common mark settings like the plain info view model and adds a CloseCommand that runs the
 * closeAction passed in. What closing does is left entirely to the caller.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.CommonMark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.CommonMark
{
    public sealed class CommonMarkTabSettingsInfoViewModel : SettingsInfoViewModel<ICommonMarkTabSettingsInfoViewModel, ICommonMarkSettingsViewModel>, ICommonMarkTabSettingsInfoViewModel
    {
        public CommonMarkTabSettingsInfoViewModel(ICommonMarkSettingsViewModel settings, Action closeAction) : base(settings)
        {
            CloseCommand = new Command(closeAction);
        }
        
        public ICommand CloseCommand { get; }
    }
}
