/*
 * Wraps common mark settings in the generic settings-info view model and adds nothing beyond the
 * base constructor.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.CommonMark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.CommonMark
{
    public sealed class CommonMarkSettingsInfoViewModel : SettingsInfoViewModel<ICommonMarkSettingsInfoViewModel, ICommonMarkSettingsViewModel>,
        ICommonMarkSettingsInfoViewModel
    {
        public CommonMarkSettingsInfoViewModel(ICommonMarkSettingsViewModel settings) : base(settings)
        {
        }
    }
}
