using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.StrongAlcohol
{
    /// <summary>
    /// Интерфейс ViewModel для раздела кеширования данных крепкого алкоголя.
    /// </summary>
    public interface IStrongAlcoholSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// ФСРАР ИД ресторана выбранного филиала
        /// </summary>
        string FsrarId { get; }

        /// <summary>
        /// UTM-адрес для выбранного филиала
        /// </summary>
        string UtmAddress { get; }

        /// <summary>
        /// Оборот коктейлей по ТТК
        /// </summary>
        bool IsCocktailsByTechCard { get; }

        /// <summary>
        /// Блокировать продажу крепкого алкоголя по времени
        /// </summary>
        bool IsNeedStrongAlcoholSaleByTimeControl { get; }

        /// <summary>
        /// Оповещать за N мин до закрытия продажи крепкого алкоголя
        /// </summary>
        int SaleTimeNotificationInMinutes { get; }

        /// <summary>
        /// Периодичность отображения оповещения в минутах
        /// </summary>
        int SaleTimeNotificationPeriodicityInMinutes { get; }

        /// <summary>
        /// Временной интервал продажи крепкого алкоголя
        /// </summary>
        string SaleTimeControlSpan { get; }

        /// <summary>
        /// Флаг использования проверки на активность акцизной марки с УТМ
        /// </summary>
        bool IsCheckExciseStampActivityInUtm { get; }

        /// <summary>
        /// Флаг использования проверки на активность акцизной марки на кассе
        /// </summary>
        bool IsCheckExciseStampActivityInFront { get; }

        /// <summary>
        /// Флаг отображения продуктов без блюд в режиме отбора
        /// </summary>
        bool IsShowProductsWithoutDishes { get; }

        /// <summary>
        /// Флаг автоматической синхронизации номенклатуры
        /// </summary>
        bool IsAutoSyncNomenclature { get; }
    }
}
