/*
 * Adds ChangeSettingValueCommand to content view models. The constraint makes T a content view
 * model of itself, so each settings page names its own interface as T.
 */
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Navigation.Interfaces.ContentView;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings
{
    public interface IContentSettingsViewModelBase<T> : IContentViewModelBase<T> where T : IContentViewModelBase<T>
    {
        ICommand ChangeSettingValueCommand { get; }
    }
}
