using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.LightAlcohol
{
    /// <summary>
    /// Интерфейс для взаимодействия с Представлением окна с настройками разливного пива
    /// </summary>
    public interface IDraughtBeerSettingsViewModel : IContentSettingsViewModelBase<IDraughtBeerSettingsViewModel>
    {
        /// <summary>
        /// Обработанные настройки плагина
        /// </summary>
        IConfigViewModel ChangedConfig { get; }

        /// <summary>
        /// Команда для открытия окна выбора товара (разливного пива)
        /// </summary>
        ICommand NomenclatureCommand { get; }

        /// <summary>
        /// Команда для открытия окна просмотра информации об объеме пива
        /// </summary>
        ICommand AmountsCommand { get; }

        /// <summary>
        /// Команда для показа окна с информацией об документах
        /// </summary>
        ICommand ShowDraftBeerDocumentsCommand { get; }

        /// <summary>
        /// Команда для показа окна с информацией о кранах
        /// </summary>
        ICommand ShowTapInfoCommand { get; }

        /// <summary>
        /// Команда для подключения кеги к крану
        /// </summary>
        ICommand ConnectingKegToTapCommand { get; }

        /// <summary>
        /// Команда для отображения окна для отключения кеги от крана
        /// </summary>
        ICommand DisconnectingKegFromTapCommand { get; }

        /// <summary>
        /// Команда для добавления крана
        /// </summary>
        ICommand AddTapCommand { get; }

        /// <summary>
        /// Команда для удаления крана
        /// </summary>
        ICommand RemoveTapCommand { get; }

        /// <summary>
        /// Команда для изменения крана
        /// </summary>
        ICommand EditTapCommand { get; }
    }
}
