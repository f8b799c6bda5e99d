using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.DraughtBeer
{
    /// <summary>
    /// Интерфейс ViewModel для раздела кеширования данных разливного пива.
    /// </summary>
    public interface IDraughtBeerSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Organization details shown read-only as text. Any of them may be empty.
        /// </summary>
        string Inn { get; }
        string Kpp { get; }
        string FiasId { get; }

        string Certificate { get; }

        /// <summary>
        /// The exchange period and storage limit are exposed as strings, so any consumer that needs
        /// numbers must parse them and handle empty or non-numeric text.
        /// </summary>
        string ChestnyZnakDataExchangePeriodMinutes { get; }

        string StorageDaysLimit { get; }

        /// <summary>
        /// Separate addresses for the V3 and V4 Chestny Znak endpoints, each exposed on its own.
        /// </summary>
        string ChestnyZnakAddressV3 { get; }

        string ChestnyZnakAddressV4 { get; }

        /// <summary>
        /// Флаг, что используем версию заказа товаров с загрузкой ТТК
        /// </summary>
        bool UseVersionWithLoadTTK { get; }

        /// <summary>
        /// Флаг использования скидки округления скидки в режиме разливных напитков
        /// </summary>
        bool IsDiscountUseForRounding { get; }

        /// <summary>
        /// Название скидки округления скидки в режиме разливных напитков
        /// </summary>
        string DiscountForRoundingName { get; }

        /// <summary>
        /// Направлять ДНЗ проверки продукции в составе отгрузки в ЧЗ с датой розлива кеги
        /// </summary>
        bool IsUseKegExpirationToChestnyZnak { get; }

        /// <summary>
        /// Показывать продукты без блюд
        /// </summary>
        bool IsShowProductsWithoutDishes { get; }

        /// <summary>
        /// Автоматически синхронизировать номенклатуру
        /// </summary>
        bool IsAutoSyncNomenclature { get; }

        /// <summary>
        /// Автоматически создавать документ списания пива в ЧЗ
        /// </summary>
        bool IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak { get; }
    }
}
