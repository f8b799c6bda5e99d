using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings
{
    /// <summary>
    /// Интерфейс для взаимодействия с Представлением настроек плагина
    /// </summary>
    public interface IConfigViewModel
    {
        /// <summary>ИНН</summary>
        string Inn { get; }

        /// <summary>КПП</summary>
        string Kpp { get; }

        /// <summary>Идентификатор ФИАС заведения.</summary>
        string FiasId { get; }

        /// <summary>Код ФСРАР (ЕГАИС).</summary>
        string FsrarId { get; }

        /// <summary>Сетевой адрес УТМ.</summary>
        string UtmAddress { get; }
        /// <summary>
        /// Stored identifier of the certificate used for marking. CertificateUserFriendlyName is
        /// the text shown for it and CertificateExpiration is its expiry, so all three describe the
        /// same certificate. It is set through
        /// ILightAlcoholSettingsViewModel.SetCertificateNameCommand.
        /// </summary>
        string CertificateName { get; }

        /// <summary>
        /// Text shown to the user for the certificate in CertificateName. Display this value, but
        /// store and match on CertificateName.
        /// </summary>
        string CertificateUserFriendlyName { get; }

        /// <summary>
        /// Expiry of the certificate in CertificateName. It is null when no certificate is set or
        /// its date is unknown.
        /// </summary>
        DateTime? CertificateExpiration { get; }

        /// <summary>Лимит хранения в днях.</summary>
        int StorageDaysLimit { get; }

        /// <summary>Лимит хранения в днях для крепких алкогольных напитков.</summary>
        int StorageDaysLimitStrongAlcoholData { get; }

        /// <summary>Сетевой адрес сервера ЧЗ (v3).</summary>
        string ChestnyZnakAddressV3 { get; }

        /// <summary>Сетевой адрес сервера ЧЗ (v4).</summary>
        string ChestnyZnakAddressV4 { get; }

        /// <summary>
        /// Период в минутах обмена данными с Честным Знаком
        /// </summary>
        int PeriodMinutesChestnyZnakDataExchange { get; }

        /// <summary>
        /// Загружать ли архив с ttk?
        /// </summary>
        bool UseVersionWithLoadTTK { get; }

        /// <summary>Используется ли скидка для округлений.</summary>
        bool IsDiscountUseForRounding { get; }
        /// <summary>Идентификатор скидки, используемой для округлений.</summary>
        Guid? DiscountForRoundingId { get; }
        /// <summary>Наименование скидки для показа пользователю.</summary>
        string DiscountUserFriendlyName { get; }

        /// <summary>Используется ли разливное пиво.</summary>
        bool IsUseDraughtBeer { get; }

        /// <summary>Используется ли крепкий алкоголь.</summary>
        bool IsUseStrongAlcohol { get; }

        /// <summary>Используется ли фасованное пиво.</summary>
        bool IsUsePackedBeer { get; }

        /// <summary>Используется ли общая маркировка.</summary>
        bool IsUseCommonMark { get; }

        /// <summary>Учитываются ли коктейли по техкарте?</summary>
        bool IsCocktailsByTechCard { get; }

        /// <summary>
        /// Используется ли контроль времени продажи крепкого алкоголя
        /// </summary>
        bool IsNeedStrongAlcoholSaleByTimeControl { get; }

        /// <summary>
        /// За сколько минут уведомлять о времени продажи крепкого алкоголя?
        /// -1 = без уведомления
        /// </summary>
        int SaleTimeNotificationInMinutes { get; }

        /// <summary>
        /// Периодичность в минутах уведомлений о времени продажи крепкого алкоголя
        /// </summary>
        int SaleTimeNotificationPeriodicityInMinutes { get; }

        /// <summary>
        /// Используется ли прямая отправка документов через УТМ
        /// </summary>
        bool IsUseDirectOsuDocumentSubmission { get; }

        /// <summary>Синхронизировать ли справочник номенклатуры?</summary>
        bool IsAutoSyncNomenclature { get; }

        /// <summary>Период в минутах синхронизации справочника номенклатуры</summary>
        int PeriodMinutesSyncNomenclature { get; }

        /// <summary>Задержка в минутах перед синхронизацией справочника номенклатуры</summary>
        int WaitBeforeSyncNomenclatureMinutes { get; }

        /// <summary>
        /// Whether common marking takes the beer settings. The CommonMark members below hold common
        /// marking's own separate values.
        /// </summary>
        bool IsUseBeerSettingsInCommonMark { get; }
        /// <summary>
        /// INN used for common marking, kept apart from Inn. It is set through
        /// IMarkSettingsViewModel.SetInnCommand.
        /// </summary>
        string InnCommonMark { get; }
        /// <summary>
        /// Certificate for common marking. Unlike most members here it has a setter, so it can
        /// change through this contract, and CertificateCommonMarkExpiration must be changed with
        /// it to keep both describing the same certificate.
        /// </summary>
        string CertificateNameCommonMark { get; set; }
        /// <summary>
        /// Expiry of the certificate in CertificateNameCommonMark. It is null when unknown.
        /// </summary>
        DateTime? CertificateCommonMarkExpiration { get; set; }
        /// <summary>
        /// Text shown to the user for CertificateNameCommonMark.
        /// </summary>
        string CertificateCommonMarkUserFriendlyName { get; }

        /// <summary>
        /// Учитывается ли срок годности розлива при передаче в систему отслеживания.
        /// </summary>
        bool IsUseKegExpirationToChestnyZnak { get; }

        /// <summary>
        /// Отображать ли товары без блюд.
        /// </summary>
        bool IsShowProductsWithoutDishes { get; }

        /// <summary>
        /// Проверять ли в УТМ активность кода акцизной марки при регистрации сканирования акцизной марки
        /// </summary>
        bool IsCheckExciseStampActivityInUtm { get; }

        /// <summary>
        /// Проверять ли активность кода акцизной марки в front при регистрации сканирования акцизной марки
        /// </summary>
        bool IsCheckExciseStampActivityInFront { get; }

        /// <summary>
        /// Через сколько дней не нужно проверять активность кода акцизной марки в front (используется, если IsCheckExciseStampActivityInFront = true)
        /// </summary>
        int NoNeedCheckExciseStampIsActiveInFrontAfterDays { get; }

        /// <summary>
        /// Автоматически создавать документы об выводе из оборота напитков в ChestnyZnak
        /// </summary>
        bool IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak { get; }

        /// <summary>
        /// Отправлять ли ActWriteOff в ЕГАИС через УТМ при выводе из оборота напитков в ChestnyZnak
        /// </summary>
        bool IsSendKegBeerEgaisWriteOffActs { get; }

        /// <summary>
        /// Таймаут для задачи синхронизации отправки ActWriteOff в ЕГАИС через УТМ
        /// </summary>
        int TimeoutMinutesSendKegBeerEgaisWriteOffActsSync { get; }

        /// <summary>Используется ли отправка ActWriteOff через УТМ.</summary>
        bool IsSendPackedBeerEgaisWriteOffActs { get; }
    }
}
