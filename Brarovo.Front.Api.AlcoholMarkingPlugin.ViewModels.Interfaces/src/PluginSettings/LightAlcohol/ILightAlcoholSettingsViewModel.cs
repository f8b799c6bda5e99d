using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.LightAlcohol
{
    /// <summary>
    /// Интерфейс для взаимодействия с Представлением окна с настройками маркировки слабоалкогольной продукции
    /// </summary>
    public interface ILightAlcoholSettingsViewModel : IContentSettingsViewModelBase<ILightAlcoholSettingsViewModel>
    {
        /// <summary>
        /// Обработанные настройки плагина
        /// </summary>
        IConfigViewModel ChangedConfig { get; }

        /// <summary>
        /// Команда выбора загрузки архива с ttk
        /// </summary>
        ICommand ChangeUseVersionWithLoadTTKCommand { get; }

        /// <summary>ИНН</summary>
        ICommand SetInnCommand { get; }

        /// <summary>КПП</summary>
        ICommand SetKppCommand { get; }

        /// <summary>Идентификатор ФИАС заведения.</summary>
        ICommand SetFiasIdCommand { get; }

        /// <summary>
        /// Sets CertificateName on ChangedConfig. CertificateUserFriendlyName and
        /// CertificateExpiration there describe the same certificate.
        /// </summary>
        ICommand SetCertificateNameCommand { get; }

        /// <summary>
        /// Sets PeriodMinutesChestnyZnakDataExchange, the exchange period in minutes.
        /// </summary>
        ICommand SetPeriodMinutesChestnyZnakDataExchangeCommand { get; }

        /// <summary>
        /// Sets StorageDaysLimit, in days. The separate strong-alcohol limit,
        /// StorageDaysLimitStrongAlcoholData, is not set here.
        /// </summary>
        ICommand SetStorageDaysLimitCommand { get; }
            
        /// <summary>Сетевой адрес сервера ЧЗ (v3)</summary>
        ICommand SetChestnyZnakAddressV3Command { get; }

        /// <summary>Сетевой адрес сервера ЧЗ (v4)</summary>
        ICommand SetChestnyZnakAddressV4Command { get; }

        /// <summary>
        /// Команда для настройки округлений.
        /// </summary>
        ICommand SetRoundingDiscountCommand { get; }
    }
}
