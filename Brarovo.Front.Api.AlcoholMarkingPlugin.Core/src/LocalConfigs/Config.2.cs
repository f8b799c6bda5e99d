using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs.HsCodeConfigModels;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    /// <summary>
    /// Файл конфигурации плагина.
    /// </summary>
    [Serializable]
    [XmlRoot("Config")]
    public class Config
    {
        /// <summary>
        /// Формат отображения времени в плагине: 00:00.
        /// </summary>
        private const string TimeFormatString = @"hh\:mm";

        /// <summary>
        /// Ограничение в днях хранения данных по акцизным маркам.
        /// </summary>
        private const int DefaultStorageDaysLimit = 30;

        /// <summary>
        /// Период обработки асинхронных внешних запросов (в минутах)
        /// </summary>
        private const int DefaultPeriodMinutesChestnyZnakDataExchange = 10;

        /// <summary>
        /// Адрес сервиса "Честный Знак" версии 3
        /// </summary>
        private const string DefaultChestnyZnakAddressV3 = "https://markirovka.crpt.ru/api/v3/true-api";

        /// <summary>
        /// Адрес сервиса "Честный Знак" версии 4
        /// </summary>
        private const string DefaultChestnyZnakAddressV4 = "https://markirovka.crpt.ru/api/v4/true-api";

        /// <summary>
        /// Период работы задачи синхронизации номенклатур (в минутах).
        /// </summary>
        public const int DefaultPeriodMinutesSyncNomenclature = 10;

        /// <summary>
        /// Продолжительность хранения данных по крепкому алкоголю (в днях).
        /// </summary>
        public const int DefaultStorageDaysLimitStrongAlcoholData = 180;

        /// <summary>
        /// Минимальная продолжительность хранения данных по крепкому алкоголю (в днях).
        /// </summary>
        public const int MinStorageDaysLimitStrongAlcoholData = 30;

        /// <summary>
        /// Время за которое будет отображаться уведомление о том, что не получится отпустить весь товар.
        /// </summary>
        private const int DefaultSaleTimeNotificationInMinutes = 60;

        /// <summary>
        /// Значения по умолчанию.
        /// </summary>
        private const int DefaultSaleTimeNotificationPeriodicityInMinutes = 60;
        /// <summary>
        /// Initial values for the serialized fields below. They also take effect when a loaded file
        /// lacks the matching element.
        /// </summary>
        private const bool DefaultIsUseBeerSettingsInCommonMark = true;
        private const int DefaultWaitBeforeSyncNomenclatureMinutes = 2;

        private const bool DefaultIsUseKegExpirationToChestnyZnak = true;
        private const bool DefaultIsAutoSyncNomenclature = true;
        private const bool DefaultIsDiscountUseForRounding = true;
        private const bool DefaultIsCheckExciseStampActivityInUtm = true;
        private const bool DefaultIsCheckExciseStampActivityInFront = true;
        /// <summary>
        /// Used as the initial value of NoNeedCheckExciseStampIsActiveInFrontAfterDays.
        /// </summary>
        private const int DefaultNoNeedCheckExciseStampIsActiveInFrontAfterDays = 180;
        /// <summary>
        /// Both write-off act synchronizations start turned off. The keg timeout below is stored
        /// whether or not they are enabled.
        /// </summary>
        private const bool DefaultIsSendKegBeerEgaisWriteOffActs = false;
        private const bool DefaultIsSendPackedBeerEgaisWriteOffActs = false;
        private const bool DefaultIsUseDraughtBeer = true;
        private const bool DefaultIsUseStrongAlcohol = true;
        private const bool DefaultIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = true;

        /// <summary>
        /// Время ожидания синхронизации актов списания кег на уничтожение с ЕГАИС (в минутах).
        /// </summary>
        private const int DefaultTimeoutMinutesSendKegBeerEgaisWriteOffActsSync = 60;

        #region Serialized fields

        /// <summary>
        /// Ограничение в днях хранения данных по акцизным маркам.
        /// </summary>
        [XmlElement]
        public int StorageDaysLimit { get; set; } = DefaultStorageDaysLimit;

        /// <summary>
        /// Продолжительность хранения данных по крепкому алкоголю (в днях).
        /// </summary>
        [XmlElement]
        public int StorageDaysLimitStrongAlcoholData { get; set; } = DefaultStorageDaysLimitStrongAlcoholData;

        /// <summary>
        /// Адрес сервиса "Честный Знак" версии 3
        /// </summary>
        [XmlElement]
        public string ChestnyZnakAddressV3 { get; set; } = DefaultChestnyZnakAddressV3;
        
        /// <summary>
        /// Адрес сервиса "Честный Знак" версии 4
        /// </summary>
        [XmlElement]
        public string ChestnyZnakAddressV4 { get; set; } = DefaultChestnyZnakAddressV4;

        /// <summary>
        /// Период обработки асинхронных внешних запросов (в минутах)
        /// </summary>
        [XmlElement]
        public int PeriodMinutesChestnyZnakDataExchange { get; set; } = DefaultPeriodMinutesChestnyZnakDataExchange;

        /// <summary>
        /// Использовать скидку для округления копеек.
        /// </summary>
        [XmlElement]
        public bool IsDiscountUseForRounding { get; set; } = DefaultIsDiscountUseForRounding;

        /// <summary>
        /// Использовать разливное пиво.
        /// </summary>
        [XmlElement]
        public bool IsUseDraughtBeer { get; set; } = DefaultIsUseDraughtBeer;

        /// <summary>
        /// Использовать крепкий алкоголь.
        /// </summary>
        [XmlElement]
        public bool IsUseStrongAlcohol { get; set; } = DefaultIsUseStrongAlcohol;

        /// <summary>
        /// Время за которое будет отображаться уведомление о том, что не получится отпустить весь товар.
        /// </summary>
        [XmlElement]
        public int SaleTimeNotificationInMinutes { get; set; } = DefaultSaleTimeNotificationInMinutes;

        /// <summary>
        /// Периодичность уведомлений в минутах.
        /// </summary>
        [XmlElement]
        public int SaleTimeNotificationPeriodicityInMinutes { get; set; } = DefaultSaleTimeNotificationPeriodicityInMinutes;

        /// <summary>
        /// Список групп кодов ТН ВЭД ЕАЭС с параметрами, которые указываются в группе.
        /// </summary>
        [XmlElement]
        public HsCodeGroupsConfigModel HsCodeGroups { get; set; } = HsCodeGroupsConfigModel.CreateDefaultObject();

        /// <summary>
        /// Автоматическая синхронизация номенклатуры.
        /// </summary>
        [XmlElement]
        public bool IsAutoSyncNomenclature { get; set; } = DefaultIsAutoSyncNomenclature;

        /// <summary>
        /// Период работы задачи синхронизации номенклатур (в минутах).
        /// </summary>
        [XmlElement]
        public int PeriodMinutesSyncNomenclature { get; set; } = DefaultPeriodMinutesSyncNomenclature;

        /// <summary>
        /// Время ожидания перед запуском синхронизации номенклатур (в минутах).
        /// </summary>
        [XmlElement]
        public int WaitBeforeSyncNomenclatureMinutes { get; set; } = DefaultWaitBeforeSyncNomenclatureMinutes;

        /// <summary>
        /// Использовать настройки из Честного знака для пива.
        /// </summary>
        [XmlElement]
        public bool IsUseBeerSettingsInCommonMark { get; set; } = DefaultIsUseBeerSettingsInCommonMark;

        /// <summary>
        /// Использовать дату истечения срока годности в кеге при отправке пива в чзн.
        /// </summary>
        [XmlElement]
        public bool IsUseKegExpirationToChestnyZnak { get; set; } = DefaultIsUseKegExpirationToChestnyZnak;

        /// <summary>
        /// Проверять, действительна ли акцизная марка продукта в УТМ.
        /// </summary>
        [XmlElement]
        public bool IsCheckExciseStampActivityInUtm { get; set; } = DefaultIsCheckExciseStampActivityInUtm;

        /// <summary>
        /// Проверять, действительна ли акцизная марка продукта во фронте.
        /// </summary>
        [XmlElement]
        public bool IsCheckExciseStampActivityInFront { get; set; } = DefaultIsCheckExciseStampActivityInFront;
        
        /// <summary>
        /// По истечению скольки дней с момента завершения заказа, не выполнять проверку того, действительна ли 
        /// акцизная марка продукта во фронте. 
        /// </summary>
        [XmlElement]
        public int NoNeedCheckExciseStampIsActiveInFrontAfterDays { get; set; } = DefaultNoNeedCheckExciseStampIsActiveInFrontAfterDays;

        /// <summary>
        /// Синхронизировать отправку актов списания кег на уничтожение с ЕГАИС с закрытием документа в ЧЗ.
        /// </summary>
        [XmlElement]
        public bool IsSendKegBeerEgaisWriteOffActs { get; set; } = DefaultIsSendKegBeerEgaisWriteOffActs;

        /// <summary>
        /// Синхронизировать отправку актов списания пива в бутылках и жестянках на уничтожение с ЕГАИС с закрытием документа в ЧЗ.
        /// </summary>
        [XmlElement]
        public bool IsSendPackedBeerEgaisWriteOffActs { get; set; } = DefaultIsSendPackedBeerEgaisWriteOffActs;

        /// <summary>
        /// Время ожидания отправки ответа о закрытии документов списания на уничтожение пива в кегах перед тем, как документ в ЧЗ перейдет в ошибочный статус.
        /// </summary>
        [XmlElement]
        public int TimeoutMinutesSendKegBeerEgaisWriteOffActsSync { get; set; } = DefaultTimeoutMinutesSendKegBeerEgaisWriteOffActsSync;

        /// <summary>
        /// Автоматически создавать документ о выводе разливного пива из оборота в чзн
        /// </summary>
        [XmlElement]
        public bool IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak { get; set; } = DefaultIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak;

        /// <summary>
        /// Список терминалов, для которых работает этот объект конфигурации.
        /// </summary>
        [XmlArray(nameof(Terminals))]
        [XmlArrayItem("Terminal")]
        public List<TerminalConfigModel> Terminals { get; set; } = new List<TerminalConfigModel>();

        /// <summary>
        /// Все терминалы выбраны?
        /// </summary>
        [XmlElement]
        public bool IsAllTerminalsSelected { get; set; } = true;

        /// <summary>
        /// Разрешенное время продажи крепкого алкоголя по дням недели.
        /// </summary>
        [XmlElement]
        public AllowedTimeWeekSalesStrongAlcoholConfigModel AllowedTimeWeekSalesStrongAlcohol { get; set; } = AllowedTimeWeekSalesStrongAlcoholConfigModel.CreateDefaultObject();

        /// <summary>
        /// Использовать уведомления по объемам.
        /// </summary>
        [XmlElement]
        public bool IsUseVolumeNotifications { get; set; } = true;

        /// <summary>
        /// Периодичность уведомлений по объемам в минутах.
        /// </summary>
        [XmlElement]
        public int VolumeNotificationPeriodicityInMinutes { get; set; } = 5;

        #endregion

        /// <summary>
        /// XmlSerializer requires this constructor. It sets only the elements present in the file,
        /// so an element missing from an older file keeps the initializer default; for example,
        /// IsUseDraughtBeer stays true.
        /// </summary>
        public Config() { }

        /// <summary>
        /// With isConfigNew set to false, this behaves the same as the parameterless constructor.
        /// </summary>
        public Config(bool isConfigNew)
        {
            // A newly created configuration starts with draught beer, strong alcohol and automatic
            // withdrawal documents turned off. A configuration loaded from a file keeps the
            // defaults of true for any of these elements it does not contain.
            if (isConfigNew)
            {
                IsUseDraughtBeer = false;
                IsUseStrongAlcohol = false;
                IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = false;
            }
        }

        /// <summary>
        /// Stored as plain text as read from the file. When the element is absent, the value is
        /// null.
        /// </summary>
        [XmlElement]
        public string Inn { get; set; }

        [XmlElement]
        public string Kpp { get; set; }

        [XmlElement]
        public string FiasId { get; set; }

        [XmlElement]
        public string FsrarId { get; set; }

        [XmlElement]
        public string UtmAddress { get; set; }

        [XmlElement]
        public string CertificateName { get; set; }

        /// <summary>
        /// Null when no expiration is stored. The Certificate property passes this value through
        /// unchanged.
        /// </summary>
        [XmlElement]
        public DateTime? CertificateExpiration { get; set; }

        /// <summary>
        /// A new object is built on every read, and XmlIgnore keeps it out of the file. Setting
        /// Name or ExpirationDate on the returned object changes nothing here; set CertificateName
        /// and CertificateExpiration instead.
        /// </summary>
        [XmlIgnore]
        public CertificateConfigModel Certificate => new CertificateConfigModel { Name = CertificateName, ExpirationDate = CertificateExpiration };

        /// <summary>
        /// When the element is absent, this keeps the bool default of false, as do the other flags
        /// in this block without an initializer.
        /// </summary>
        [XmlElement]
        public bool UseVersionWithLoadTTK { get; set; }

        [XmlElement]
        public Guid? DiscountForRoundingId { get; set; }

        [XmlElement]
        public bool IsUsePackedBeer { get; set; }

        [XmlElement]
        public bool IsUseCommonMark { get; set; }

        [XmlElement]
        public bool IsCocktailsByTechCard { get; set; }

        /// <summary>
        /// Контролировать продажу крепкого алкоголя по времени.
        /// </summary>
        [XmlElement]
        public bool IsNeedStrongAlcoholSaleByTimeControl { get; set; }

        /// <summary>
        /// Использовать прямую отправку ОСУ документов в ЧЗ.
        /// </summary>
        [XmlElement]
        public bool IsUseDirectOsuDocumentSubmission { get; set; }

        /// <summary>
        /// ИНН для CommonMark.
        /// </summary>
        [XmlElement]
        public string InnCommonMark { get; set; }

        /// <summary>
        /// Название сертификата для CommonMark.
        /// </summary>
        [XmlElement]
        public string CertificateNameCommonMark { get; set; }

        /// <summary>
        /// Срок действия сертификата для CommonMark.
        /// </summary>
        [XmlElement]
        public DateTime? CertificateCommonMarkExpiration { get; set; }

        /// <summary>
        /// Настройки сертификата для CommonMark.
        /// </summary>
        [XmlIgnore]
        public CertificateConfigModel CertificateCommonMark => new CertificateConfigModel { Name = CertificateNameCommonMark, ExpirationDate = CertificateCommonMarkExpiration };

        /// <summary>
        /// Показывать в отчете позиции без блюд.
        /// </summary>
        [XmlElement]
        public bool IsShowProductsWithoutDishes { get; set; }

        /// <summary>
        /// Получить разрешенный временной диапазон для продажи крепкого алкоголя.
        /// Или получить ранее кэшированное значение.
        /// </summary>
        public IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> GetAllowedTimeSpanWeekSalesStrongAlcohol()
        {
            // The table is built once, on the first call, and the same instance is returned after
            // that. Replacing AllowedTimeWeekSalesStrongAlcohol afterwards does not change the
            // result. Only SetAllowedTimeWeekSalesStrongAlcohol updates both the cache and the
            // serialized list.
            if (cachedAllowedTimeSpanWeekSalesStrongAlcohol is null)
            {
                // Each weekday must appear exactly once in the serialized list, because Single
                // throws if a day is missing or repeated. Each Start and End must match "hh:mm" in
                // the invariant culture, for example "09:30", which parses to 9 h 30 min.
                // Otherwise ParseExact throws and the cache stays null, so the next call tries
                // again.
                cachedAllowedTimeSpanWeekSalesStrongAlcohol = new Dictionary<DayOfWeek, StartEndTimeSpanConfigModel>
                {
                    {
                        DayOfWeek.Monday,
                        new StartEndTimeSpanConfigModel(
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Monday).Start, TimeFormatString, CultureInfo.InvariantCulture),
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Monday).End, TimeFormatString, CultureInfo.InvariantCulture))
                    },
                    {
                        DayOfWeek.Tuesday,
                        new StartEndTimeSpanConfigModel(
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Tuesday).Start, TimeFormatString, CultureInfo.InvariantCulture),
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Tuesday).End, TimeFormatString, CultureInfo.InvariantCulture))
                    },
                    {
                        DayOfWeek.Wednesday,
                        new StartEndTimeSpanConfigModel(
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Wednesday).Start, TimeFormatString, CultureInfo.InvariantCulture),
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Wednesday).End, TimeFormatString, CultureInfo.InvariantCulture))
                    },
                    {
                        DayOfWeek.Thursday,
                        new StartEndTimeSpanConfigModel(
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Thursday).Start, TimeFormatString, CultureInfo.InvariantCulture),
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Thursday).End, TimeFormatString, CultureInfo.InvariantCulture))
                    },
                    {
                        DayOfWeek.Friday,
                        new StartEndTimeSpanConfigModel(
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Friday).Start, TimeFormatString, CultureInfo.InvariantCulture),
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Friday).End, TimeFormatString, CultureInfo.InvariantCulture))
                    },
                    {
                        DayOfWeek.Saturday,
                        new StartEndTimeSpanConfigModel(
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Saturday).Start, TimeFormatString, CultureInfo.InvariantCulture),
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Saturday).End, TimeFormatString, CultureInfo.InvariantCulture))
                    },
                    {
                        DayOfWeek.Sunday,
                        new StartEndTimeSpanConfigModel(
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Sunday).Start, TimeFormatString, CultureInfo.InvariantCulture),
                            TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Sunday).End, TimeFormatString, CultureInfo.InvariantCulture))
                    },
                };
            }

            // Callers share this one dictionary instance across calls.
            return cachedAllowedTimeSpanWeekSalesStrongAlcohol;
        }

        /// <summary>
        /// Настроить разрешенный временной диапазон для продажи крепкого алкоголя.
        /// </summary>
        public void SetAllowedTimeWeekSalesStrongAlcohol(Dictionary<DayOfWeek, StartEndTimeSpanConfigModel> allowedTimeSpanWeekSalesStrongAlcohol)
        {
            // The cache keeps a reference to the caller's dictionary, not a copy. Later changes
            // the caller makes to it show up in GetAllowedTimeSpanWeekSalesStrongAlcohol but not
            // in the list that is saved to XML.
            cachedAllowedTimeSpanWeekSalesStrongAlcohol = allowedTimeSpanWeekSalesStrongAlcohol;
            // The dictionary must contain all seven weekdays. A missing one throws
            // KeyNotFoundException after the cache has already been replaced, and the serialized
            // list then keeps its previous values.
            AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol = new List<DayOfWeekAndStartEndTimeConfigModel>
            {
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Monday, allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Monday].Start.ToString(TimeFormatString), allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Monday].End.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Tuesday, allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Tuesday].Start.ToString(TimeFormatString), allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Tuesday].End.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Wednesday, allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Wednesday].Start.ToString(TimeFormatString), allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Wednesday].End.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Thursday, allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Thursday].Start.ToString(TimeFormatString), allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Thursday].End.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Friday, allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Friday].Start.ToString(TimeFormatString), allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Friday].End.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Saturday, allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Saturday].Start.ToString(TimeFormatString), allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Saturday].End.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Sunday, allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Sunday].Start.ToString(TimeFormatString), allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Sunday].End.ToString(TimeFormatString)),
            };
        }

        /// <summary>
        /// This field is private, so XmlSerializer does not write it. It is rebuilt from
        /// AllowedTimeWeekSalesStrongAlcohol on the first call to the getter after loading.
        /// </summary>
        private Dictionary<DayOfWeek, StartEndTimeSpanConfigModel> cachedAllowedTimeSpanWeekSalesStrongAlcohol;
    }
}
