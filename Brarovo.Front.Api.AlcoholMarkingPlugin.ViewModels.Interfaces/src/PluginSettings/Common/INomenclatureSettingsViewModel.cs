/*
 * Settings page for nomenclature: the edited configuration plus commands to load the nomenclature
 * and to set the sync period in minutes.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Common
{
    public interface INomenclatureSettingsViewModel : IContentSettingsViewModelBase<INomenclatureSettingsViewModel>
    {
        IConfigViewModel ChangedConfig { get; }
        ICommand LoadNomenclatureCommand { get; }
        ICommand PeriodMinutesSyncNomenclatureCommand { get; }
    }
}
