using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Common
{
    /// <summary>
    /// Интерфейс для представления окна с настройками справочника номенклатуры
    /// </summary>
    public interface INomenclatureSettingsViewModel : IContentSettingsViewModelBase<INomenclatureSettingsViewModel>
    {
        /// <summary>
        /// Обработанные настройки плагина
        /// </summary>
        IConfigViewModel ChangedConfig { get; }

        /// <summary>
        /// Команда синхронизации/выгрузки справочника номенклатуры
        /// </summary>
        ICommand LoadNomenclatureCommand { get; }

        /// <summary>
        /// Команда установки периодичности синхронизации справочника номенклатуры
        /// </summary>
        ICommand PeriodMinutesSyncNomenclatureCommand { get; }
    }
}
