/*
 * Settings page for draught beer: the edited configuration and commands for nomenclature, amounts,
 * documents and tap info, for connecting and disconnecting kegs, and for adding, removing and
 * editing taps.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.LightAlcohol
{
    public interface IDraughtBeerSettingsViewModel : IContentSettingsViewModelBase<IDraughtBeerSettingsViewModel>
    {
        IConfigViewModel ChangedConfig { get; }
        ICommand NomenclatureCommand { get; }
        ICommand AmountsCommand { get; }
        ICommand ShowDraftBeerDocumentsCommand { get; }
        ICommand ShowTapInfoCommand { get; }
        ICommand ConnectingKegToTapCommand { get; }
        ICommand DisconnectingKegFromTapCommand { get; }
        ICommand AddTapCommand { get; }
        ICommand RemoveTapCommand { get; }
        ICommand EditTapCommand { get; }
    }
}
