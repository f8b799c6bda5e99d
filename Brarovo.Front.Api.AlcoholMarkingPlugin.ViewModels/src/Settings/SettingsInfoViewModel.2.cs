/*
 * Wraps one settings object for display under a localized title; the settings arrive once through
 * the constructor and cannot be replaced later.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings
{
    public class SettingsInfoViewModel : ViewModelBase<ISettingsInfoViewModel>, ISettingsInfoViewModel
    {
        /// <summary>
        /// The public setter lets callers change this default.
        /// </summary>
        public override string Title { get; set; } = UIResources.ChestnyZnakSettingsInfoSettingsTitle;

        public SettingsInfoViewModel
        (
            ISettingViewModel settings
        )
        {
            Settings = settings;
        }

        public ISettingViewModel Settings { get; }
    }
}
