using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Mark
{
    /// <summary>
    /// Интерфейс для взаимодействия с Представлением окна с настройками маркировки товара
    /// </summary>
    public interface IMarkSettingsViewModel : IContentSettingsViewModelBase<IMarkSettingsViewModel>
    {
        /// <summary>
        /// Обработанные настройки плагина
        /// </summary>
        IConfigViewModel ChangedConfig { get; }

        /// <summary>
        /// Команда для показа окна с информацией о продажах
        /// </summary>
        ICommand ShowCommonMarkSalesInfoCommand { get; }

        /// <summary>
        /// Команда для установки ИНН для маркировки.
        /// </summary>
        ICommand SetInnCommand { get; }

        /// <summary>Команда для установки сертификата для маркировки.</summary>
        ICommand SetCertificateNameCommand { get; }
    }
}
