using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.LightAlcohol
{
    /// <summary>
    /// Интерфейс для взаимодействия с Представлением окна с настройками фасованного пива
    /// </summary>
    public interface IPackedBeerAlcoholSettingsViewModel : IContentSettingsViewModelBase<IPackedBeerAlcoholSettingsViewModel>
    {
        /// <summary>
        /// Обработанные настройки плагина
        /// </summary>
        IConfigViewModel ChangedConfig { get; }

        /// <summary>
        /// Команда для открытия окна выбора товара (фасованного пива)
        /// </summary>
        ICommand NomenclatureCommand { get; }
        
        /// <summary>Команда для изменения настройки отправки ActWriteOff через УТМ.</summary>
        ICommand SetIsSendKegBeerEgaisWriteOffActsCommand { get; }

        /// <summary>Команда для изменения настройки отправки ActWriteOff через УТМ.</summary>
        ICommand SetIsSendPackedBeerEgaisWriteOffActsCommand { get; }

        /// <summary>
        /// Shows the packed-beer sales list. The IsSendPackedBeerEgaisWriteOffActs setting toggled
        /// above is also exposed by the packed-beer sales view models.
        /// </summary>
        ICommand ShowPackedBeerMarkSalesInfoCommand { get; }
    }
}
