using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings
{
    /// <summary>
    /// Интерфейс для взаимодействия с Представлением окна с настройками плагина
    /// </summary>
    public interface IPluginSettingsViewModel : IWindowViewModelBase<IPluginSettingsViewModel>
    {
        /// <summary>
        /// Вкладка 'Основные операции'
        /// </summary>
        object MainOperationsViewModel { get; }

        /// <summary>
        /// Вкладка 'Маркировка'
        /// </summary>
        object MarkViewModel { get; set; }

        /// <summary>
        /// Вкладка 'Слабый алкоголь'
        /// </summary>
        object LightAlcoholViewModel { get; set; }

        /// <summary>
        /// Вкладка 'Общие настройки'
        /// </summary>
        object CommonSettingsViewModel { get; set; }

        /// <summary>
        /// Вкладка 'Крепкий алкоголь'
        /// </summary>
        object StrongAlcoholViewModel { get; set; }

        /// <summary>
        /// Номер выбранной вкладки
        /// </summary>
        int SelectedTabIndex { get; set; }

        /// <summary>
        /// Команда, открывающая окно "Вывод из оборота не разливного пива".
        /// </summary>
        ICommand WithdrawalSettingsCommand { get; }

        /// <summary>Команда для открытия окна с настройками маркировки.</summary>
        ICommand MarkSettingsCommand { get; }

        /// <summary>Команда для открытия окна с информацией для настройки маркировки.</summary>
        ICommand MarkSettingsInfoCommand { get; }

        /// <summary>Команда для открытия окна с настройками разливного пива.</summary>
        ICommand DraughtBeerSettingsCommand { get; }

        /// <summary>Команда для открытия окна с настройками фасованного пива.</summary>
        ICommand PackedBeerAlcoholSettingsCommand { get; }

        /// <summary>Команда для открытия окна с настройками маркировки слабоалкогольной продукции</summary>
        ICommand LightAlcoholSettingsCommand { get; }

        /// <summary>
        /// Команда для открытия окна с информацией для настройки слабоалкогольной продукции
        /// </summary>
        ICommand LightAlcoholSettingsInfoCommand { get; }

        /// <summary>Команда для открытия окна с настройками справочника номенклатуры.</summary>
        ICommand NomenclatureSettingsCommand { get; }

        /// <summary>
        /// Команда для открытия окна с настройками использования модулей
        /// </summary>
        ICommand ModulesUsingSettingsCommand { get; }

        /// <summary>
        /// Команда для открытия окна с операциями с крепкой алкогольной продукцией
        /// </summary>
        ICommand StrongAlcoholOperationsCommand { get; }

        /// <summary>
        /// Команда для открытия окна с настройками времени продажи алкогольной продукции
        /// </summary>
        ICommand StrongAlcoholTimeSettingsCommand { get; }

        /// <summary>
        /// Команда для открытия окна с общими настройками крепкой алкогольной продукции
        /// </summary>
        ICommand StrongAlcoholCommonSettingsCommand { get; }

        /// <summary>
        /// Команда для открытия окна с информацией для настройки крепкой алкогольной продукции
        /// </summary>
        ICommand StrongAlcoholInfoCommand { get; }

        /// <summary>
        /// Команда закрытия окна
        /// </summary>
        ICommand CloseWindowCommand { get; }
    }
}
