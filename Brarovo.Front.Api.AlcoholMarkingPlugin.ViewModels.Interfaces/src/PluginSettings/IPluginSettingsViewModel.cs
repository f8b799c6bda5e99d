/*
 * Window view model for the plugin settings window. Each tab's content is an untyped object,
 * SelectedTabIndex picks the tab, and one command per settings or info page switches what is
 * shown, plus a close command.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings
{
    public interface IPluginSettingsViewModel : IWindowViewModelBase<IPluginSettingsViewModel>
    {
        /// <summary>
        /// This one is get-only, while the four other tab contents are settable, so only those can
        /// be swapped from outside.
        /// </summary>
        object MainOperationsViewModel { get; }
        object MarkViewModel { get; set; }
        object LightAlcoholViewModel { get; set; }
        object CommonSettingsViewModel { get; set; }
        object StrongAlcoholViewModel { get; set; }
        int SelectedTabIndex { get; set; }
        ICommand WithdrawalSettingsCommand { get; }
        ICommand MarkSettingsCommand { get; }
        ICommand MarkSettingsInfoCommand { get; }
        ICommand DraughtBeerSettingsCommand { get; }
        ICommand PackedBeerAlcoholSettingsCommand { get; }
        ICommand LightAlcoholSettingsCommand { get; }
        ICommand LightAlcoholSettingsInfoCommand { get; }
        ICommand NomenclatureSettingsCommand { get; }
        ICommand ModulesUsingSettingsCommand { get; }
        ICommand StrongAlcoholOperationsCommand { get; }
        ICommand StrongAlcoholTimeSettingsCommand { get; }
        ICommand StrongAlcoholCommonSettingsCommand { get; }
        ICommand StrongAlcoholInfoCommand { get; }
        ICommand CloseWindowCommand { get; }
    }
}
