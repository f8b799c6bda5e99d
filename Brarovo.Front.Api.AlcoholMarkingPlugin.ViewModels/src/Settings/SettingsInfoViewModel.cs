/*
 * Generic window model that only exposes a settings object of type T for display under a localized
 * title; TViewModel is the interface that the base registers this concrete type against.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings
{
    public class SettingsInfoViewModel<TViewModel, T> : WindowViewModelBase<TViewModel> where TViewModel :  IWindowViewModelBase<TViewModel>
    {
        public override string Title { get; set; } = UIResources.SettingsInfoTitle;

        public SettingsInfoViewModel(T settings)
        {
            Settings = settings;
        }

        public T Settings { get; }
    }
}
