using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs.HsCodeConfigModels;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    /// <summary>
    /// Plugin settings, saved as XML by XmlSerializer. Any element missing from the file keeps the
    /// property initializer below. A value read out of range stays as read until Normalize is
    /// called, so code that loads a file should normalize it before use.
    /// </summary>
    [Serializable]
    [XmlRoot("Config")]
    public class Config
    {
        #region ConstantDefaultValues

        /// <summary>
        /// Количество дней, сколько будут хранится данные (чеки, оплаты).
        /// </summary>
        [XmlElement]
        public int StorageDaysLimit { get; set; } = DefaultStorageDaysLimit;

        /// <summary>
        /// Custom TimeSpan format of two-digit hours and minutes, with the colon escaped. For
        /// example, "09:30" parses to 9 h 30 min. The sale hours are both parsed and written with
        /// it, so the stored strings must match it exactly. Only the hours component is written, so
        /// a span of a day or more loses its days: 24 h is written as "00:00".
        /// </summary>
        private const string TimeFormatString = @"hh\:mm";

        /// <summary>
        /// Количество дней, сколько будут хранится данные в БД плагина по крепкому алкоголю.
        /// </summary>
        [XmlElement]
        public int StorageDaysLimitStrongAlcoholData { get; set; } = DefaultStorageDaysLimitStrongAlcoholData;

        /// <summary>
        /// Адрес учетной системы "Честный знак".
        /// </summary>
        [XmlElement]
        public string ChestnyZnakAddressV3 { get; set; } = DefaultChestnyZnakAddressV3;

        /// <summary>
        /// Адрес учетной системы "Честный знак" для версии 4.
        /// </summary>
        [XmlElement]
        public string ChestnyZnakAddressV4 { get; set; } = DefaultChestnyZnakAddressV4;

        /// <summary>
        /// Интервал, через который будет происходить обмен данными с ЧестныйЗнак (в минутах).
        /// </summary>
        [XmlElement]
        public int PeriodMinutesChestnyZnakDataExchange { get; set; } = DefaultPeriodMinutesChestnyZnakDataExchange;

        /// <summary>
        /// Использование скидки при округлении суммы.
        /// </summary>
        [XmlElement]
        public bool IsDiscountUseForRounding { get; set; } = DefaultIsDiscountUseForRounding;

        /// <summary>
        /// Использовать учет пива на разлив.
        /// </summary>
        [XmlElement]
        public bool IsUseDraughtBeer { get; set; } = DefaultIsUseDraughtBeer;

        /// <summary>
        /// Использовать учет крепкого алкоголя.
        /// </summary>
        [XmlElement]
        public bool IsUseStrongAlcohol { get; set; } = DefaultIsUseStrongAlcohol;

        /// <summary>
        /// Время чтобы издать предупреждение приближающего истечения срока хранения в минутах.
        /// </summary>
        [XmlElement]
        public int SaleTimeNotificationInMinutes { get; set; } = DefaultSaleTimeNotificationInMinutes;

        /// <summary>
        /// Интервал, через который будет повторяться сообщение "скоро истечет срок годности валидного кода маркировки" (в минутах).
        /// </summary>
        [XmlElement]
        public int SaleTimeNotificationPeriodicityInMinutes { get; set; } = DefaultSaleTimeNotificationPeriodicityInMinutes;

        /// <summary>
        /// Параметры привязки кодов к группам работы с маркировкой в данном плагине.
        /// </summary>
        [XmlElement]
        public HsCodeGroupsConfigModel HsCodeGroups { get; set; } = HsCodeGroupsConfigModel.CreateDefaultObject();

        /// <summary>
        /// Автоматическое получение списка номенклатурных изделий из системы «Честный знак».
        /// </summary>
        [XmlElement]
        public bool IsAutoSyncNomenclature { get; set; } = DefaultIsAutoSyncNomenclature;

        /// <summary>
        /// Интервал, через который будет происходить обмен данными с ЧестныйЗнак по загрузке номенклатуры (в минутах).
        /// </summary>
        [XmlElement]
        public int PeriodMinutesSyncNomenclature { get; set; } = DefaultPeriodMinutesSyncNomenclature;

        /// <summary>
        /// Количество минут, после которых отправить первый запрос на загрузку номенклатуры в ЧЗ.
        /// </summary>
        [XmlElement]
        public int WaitBeforeSyncNomenclatureMinutes { get; set; } = DefaultWaitBeforeSyncNomenclatureMinutes;

        /// <summary>
        /// Использовать настройки пива.
        /// </summary>
        [XmlElement]
        public bool IsUseBeerSettingsInCommonMark { get; set; } = DefaultIsUseBeerSettingsInCommonMark;

        /// <summary>
        /// Использовать сроки годности кег.
        /// </summary>
        [XmlElement]
        public bool IsUseKegExpirationToChestnyZnak { get; set; } = DefaultIsUseKegExpirationToChestnyZnak;

        /// <summary>
        /// Проверить в УТМ активность акцизной марки перед нанесением. Разрешить нанести акцизную марку только если она в статусе 'IMPORT_CODE'.
        /// </summary>
        [XmlElement]
        public bool IsCheckExciseStampActivityInUtm { get; set; } = DefaultIsCheckExciseStampActivityInUtm;

        /// <summary>
        /// Проверить в ЧЗ активность акцизной марки перед нанесением. Разрешить нанести акцизную марку только если она в статусе 'EMITTED'.
        /// </summary>
        [XmlElement]
        public bool IsCheckExciseStampActivityInFront { get; set; } = DefaultIsCheckExciseStampActivityInFront;

        /// <summary>
        /// Не проверять статус нанесения, если дата производства акцизной марки была более N дней от текущего дня. (0 - растянуто до бесконечности, то есть всегда проверяет)
        /// </summary>
        [XmlElement]
        public int NoNeedCheckExciseStampIsActiveInFrontAfterDays { get; set; } = DefaultNoNeedCheckExciseStampIsActiveInFrontAfterDays;

        /// <summary>
        /// Тайм-аут в минутах, через которые отправлять отчет об использовании разливного пива (АВГПВХ) в ЕГАИС.
        /// </summary>
        [XmlElement]
        public int TimeoutMinutesSendKegBeerEgaisWriteOffActsSync { get; set; } = DefaultTimeoutMinutesSendKegBeerEgaisWriteOffActsSync;

        /// <summary>
        /// Keeps a value only if it lies in min..max, both ends inclusive. A value outside on
        /// either side is replaced by the default, not clamped. Example with 5..60 and default 10:
        /// 4 -&gt; 10, 61 -&gt; 10, 60 -&gt; 60.
        /// </summary>
        public static int ToAllowedOrDefault(int value, int min, int max, int defaultValue)
        {
            return value >= min && value <= max ? value : defaultValue;
        }

        /// <summary>
        /// Variant for storage days. A value above max is cut down to max, but a value below min
        /// still falls back to the default. Example with 30..365 and default 180: 400 -&gt; 365, 10
        /// -&gt; 180, 90 -&gt; 90.
        /// </summary>
        public static int ToAllowedStorageDays(int value, int min, int max, int defaultValue)
        {
            // Clamping first means an oversized retention keeps the longest allowed period instead
            // of dropping back to the default.
            if (value > max)
                return max;

            // Only values at or below max reach this point, so here only a value under min is
            // replaced.
            return ToAllowedOrDefault(value, min, max, defaultValue);
        }

        /// <summary>
        /// Минимальное количество дней, в течение которых будут храниться данные (чеки, оплаты).
        /// </summary>
        public const int MinStorageDaysLimit = 30;

        /// <summary>
        /// Максимально количество дней, в течение которых будут храниться данные (чеки, оплаты).
        /// </summary>
        public const int MaxStorageDaysLimit = 365;

        /// <summary>
        /// Максимально количество дней, в течение которых будут храниться данные.
        /// </summary>
        public const int MaxStorageDaysLimitStrongAlcoholData = 365;

        /// <summary>
        /// Минимальный интервал, через который будет происходить обмен данными с ЧестныйЗнак (в минутах).
        /// </summary>
        public const int MinPeriodMinutesChestnyZnakDataExchange = 5;

        /// <summary>
        /// Максимальный интервал, через который будет происходить обмен данными с ЧестныйЗнак (в минутах).
        /// </summary>
        public const int MaxPeriodMinutesChestnyZnakDataExchange = 60;

        /// <summary>
        /// Минимальное время чтобы издать предупреждение приближающего истечения срока хранения в минутах.
        /// </summary>
        public const int MinSaleTimeNotificationInMinutes = 1;

        /// <summary>
        /// Максимальное время чтобы издать предупреждение приближающего истечения срока хранения в минутах.
        /// </summary>
        public const int MaxSaleTimeNotificationInMinutes = 240;

        /// <summary>
        /// Минимальный интервал, через который будет повторяться сообщение "скоро истечет срок годности валидного кода маркировки" (в минутах).
        /// </summary>
        public const int MinSaleTimeNotificationPeriodicityInMinutes = 1;

        /// <summary>
        /// Максимальный интервал, через который будет повторяться сообщение "скоро истечет срок годности валидного кода маркировки" (в минутах).
        /// </summary>
        public const int MaxSaleTimeNotificationPeriodicityInMinutes = 240;

        /// <summary>
        /// Минимальный интервал, через который будет происходить обмен данными с ЧестныйЗнак по загрузке номенклатуры (в минутах).
        /// </summary>
        public const int MinPeriodMinutesSyncNomenclature = 10;

        /// <summary>
        /// Максимальный интервал, через который будет происходить обмен данными с ЧестныйЗнак по загрузке номенклатуры (в минутах).
        /// </summary>
        public const int MaxPeriodMinutesSyncNomenclature = 1 * 24 * 60;

        /// <summary>
        /// Минимальное количество минут, после которых отправить первый запрос на загрузку номенклатуры в ЧЗ.
        /// </summary>
        public const int MinWaitBeforeSyncNomenclatureMinutes = 1;

        /// <summary>
        /// Максимальное количество минут, после которых отправить первый запрос на загрузку номенклатуры в ЧЗ.
        /// </summary>
        public const int MaxWaitBeforeSyncNomenclatureMinutes = 60;

        /// <summary>
        /// Проверять статус АМ если дата проиводства была включительно в течение N дней.
        /// </summary>
        public const int MinNoNeedCheckExciseStampIsActiveInFrontAfterDays = 0;

        /// <summary>
        /// Проверять статус АМ если дата проиводства была включительно в течение N дней (растянуто до бесконечности).
        /// </summary>
        public const int MaxNoNeedCheckExciseStampIsActiveInFrontAfterDays = 365;

        /// <summary>
        /// Количество дней, сколько будут хранится данные (чеки, оплаты).
        /// </summary>
        public const int DefaultStorageDaysLimit = MinStorageDaysLimit;

        /// <summary>
        /// Интервал, через который будет происходить обмен данными с ЧестныйЗнак (в минутах).
        /// </summary>
        public const int DefaultPeriodMinutesChestnyZnakDataExchange = 10;

        /// <summary>
        /// Default endpoints, used when the file has no address element.
        /// </summary>
        private const string DefaultChestnyZnakAddressV3 = @"https://markirovka.crpt.ru/api/v3/true-api";
        private const string DefaultChestnyZnakAddressV4 = @"https://markirovka.crpt.ru/api/v4/true-api";

        /// <summary>
        /// Время чтобы издать предупреждение приближающего истечения срока хранения в минутах.
        /// </summary>
        public const int DefaultSaleTimeNotificationInMinutes = 60;

        /// <summary>
        /// Интервал, через который будет повторяться сообщение "скоро истечет срок годности валидного кода маркировки" (в минутах).
        /// </summary>
        public const int DefaultSaleTimeNotificationPeriodicityInMinutes = 60;

        private const bool DefaultIsUseBeerSettingsInCommonMark = true;

        /// <summary>
        /// Количество минут, после которых отправить первый запрос на загрузку номенклатуры в ЧЗ.
        /// </summary>
        public const int DefaultWaitBeforeSyncNomenclatureMinutes = 2;

        private const bool DefaultIsUseKegExpirationToChestnyZnak = true;
        private const bool DefaultIsAutoSyncNomenclature = true;
        private const bool DefaultIsDiscountUseForRounding = true;
        private const bool DefaultIsCheckExciseStampActivityInUtm = true;
        private const bool DefaultIsCheckExciseStampActivityInFront = true;

        /// <summary>
        /// Не проверять статус нанесения, если дата производства акцизной марки была более N дней от текущего дня. (0 - растянуто до бесконечности, то есть всегда проверяет)
        /// </summary>
        public const int DefaultNoNeedCheckExciseStampIsActiveInFrontAfterDays = 180;

        private const bool DefaultIsSendKegBeerEgaisWriteOffActs = false;
        private const bool DefaultIsSendPackedBeerEgaisWriteOffActs = false;
        private const bool DefaultIsUseDraughtBeer = true;
        private const bool DefaultIsUseStrongAlcohol = true;
        private const bool DefaultIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = true;

        /// <summary>
        /// Интервал, через который будет происходить обмен данными с ЧестныйЗнак по загрузке номенклатуры (в минутах).
        /// </summary>
        public const int DefaultPeriodMinutesSyncNomenclature = 10;

        /// <summary>
        /// Количество дней, сколько будут храниться данные в БД плагина по крепкому алкоголю.
        /// </summary>
        public const int DefaultStorageDaysLimitStrongAlcoholData = 180;

        /// <summary>
        /// Минимальное количество дней, сколько будут храниться данные в БД плагина по крепкому алкоголю.
        /// </summary>
        public const int MinStorageDaysLimitStrongAlcoholData = 30;

        /// <summary>
        /// Тайм-аут в минутах, через которые отправлять отчет об использовании разливного пива (АВГПВХ) в ЕГАИС.
        /// </summary>
        public const int DefaultTimeoutMinutesSendKegBeerEgaisWriteOffActsSync = 60;

        /// <summary>
        /// Минимальное значение тайм-аут в минутах, через которые отправлять отчет об использовании разливного пива (АВГПВХ) в ЕГАИС.
        /// </summary>
        public const int MinTimeoutMinutesSendKegBeerEgaisWriteOffActsSync = 5;

        /// <summary>
        /// Максимальное значение тайм-аут в минутах, через которые отправлять отчет об использовании разливного пива (АВГПВХ) в ЕГАИС.
        /// </summary>
        public const int MaxTimeoutMinutesSendKegBeerEgaisWriteOffActsSync = 60 * 24;

        /// <summary>
        /// Интервал, через который будет повторяться сообщение "недоливы и перелива через фискальник" (в минутах).
        /// </summary>
        public const int DefaultVolumeNotificationPeriodicityInMinutes = 5;

        /// <summary>
        /// Размер блока при отправке "недоливы и перелива через фискальник" на сервер формулы.
        /// </summary>
        public const short DefaultCocktailsToServerBatchSize = 250;

        /// <summary>
        /// Задержка между отправкой блоков "недоливы и перелива через фискальник" на сервер формулы (в секундах).
        /// </summary>
        public const short DefaultCocktailsToServerSendTimeoutInSec = 1;

        /// <summary>
        /// Задержка между отправкой блоков "недоливы и перелива через фискальник" на сервер формулы (в секундах).
        /// </summary>
        public const short MinCocktailsToServerSendTimeoutInSec = 0;

        /// <summary>
        /// Задержка между отправкой блоков "недоливы и перелива через фискальник" на сервер формулы (в секундах).
        /// </summary>
        public const short MaxCocktailsToServerSendTimeoutInSec = 10;

        /// <summary>
        /// Минимальный размер блока при отправке "недоливы и перелива через фискальник" на сервер формулы.
        /// </summary>
        public const short MinCocktailsToServerBatchSize = 50;

        /// <summary>
        /// Максимальный размер блока при отправке "недоливы и перелива через фискальник" на сервер формулы.
        /// </summary>
        public const short MaxCocktailsToServerBatchSize = 250;

        /// <summary>
        /// Минимальный интервал, через который будет повторяться сообщение "недоливы и перелива через фискальник" (в минутах).
        /// </summary>
        public const int MinVolumeNotificationPeriodicityInMinutes = 1;

        /// <summary>
        /// Максимальный интервал, через который будет повторяться сообщение "недоливы и перелива через фискальник" (в минутах).
        /// </summary>
        public const int MaxVolumeNotificationPeriodicityInMinutes = 60;

        #endregion

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. This one keeps the initializer
        /// defaults, so draught beer and strong alcohol accounting start switched on.
        /// </summary>
        public Config() { }

        /// <summary>
        /// Property initializers run before this body, so the assignments below override them. With
        /// true, draught beer, strong alcohol and automatic withdrawal documents start off and
        /// UseVersionWithLoadTTK starts on. With false, the result matches the parameterless
        /// constructor.
        /// </summary>
        public Config(bool isConfigNew)
        {
            if (isConfigNew)
            {
                IsUseDraughtBeer = false;
                IsUseStrongAlcohol = false;
                IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = false;
                UseVersionWithLoadTTK = true;
            }
        }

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

        [XmlElement]
        public DateTime? CertificateExpiration { get; set; }

        /// <summary>
        /// Not serialized; built from CertificateName and CertificateExpiration. Each read returns
        /// a new object, so setting its members changes nothing here. Write the two stored
        /// properties instead.
        /// </summary>
        [XmlIgnore]
        public CertificateConfigModel Certificate
        {
            get
            {
                return new CertificateConfigModel
                {
                    Name = CertificateName,
                    ExpirationDate = CertificateExpiration
                };
            }
        }

        /// <summary>
        /// This property has no initializer, so a file without the element reads as false. Only
        /// Config(true) turns it on.
        /// </summary>
        [XmlElement]
        public bool UseVersionWithLoadTTK { get; set; }

        [XmlElement]
        public Guid? DiscountForRoundingId { get; set; }

        /// <summary>
        /// Использовать настройку "Использовать учет упакованного пива"?
        /// </summary>
        [XmlElement]
        public bool IsUsePackedBeer { get; set; }
        
        /// <summary>
        /// Использовать "Честный знак.Маркированные товары"?
        /// </summary>
        [XmlElement]
        public bool IsUseCommonMark { get; set; }

        /// <summary>
        /// Собирать коктейли по ТТК?
        /// </summary>
        [XmlElement]
        public bool IsCocktailsByTechCard { get; set; }

        /// <summary>
        /// Терминалы, на которых будет работать данный плагин.
        /// </summary>
        [XmlArray("Terminals")]
        [XmlArrayItem("Terminal")]
        public List<TerminalConfigModel> Terminals { get; set; } = new List<TerminalConfigModel>();

        /// <summary>
        /// Параметры на 'все терминалы'.
        /// </summary>
        [XmlElement]
        public bool IsAllTerminalsSelected { get; set; } = true;
        
        /// <summary>
        /// Контролировать продажу крепкого алкоголя по времени
        /// </summary>
        [XmlElement]
        public bool IsNeedStrongAlcoholSaleByTimeControl { get; set; }        

        /// <summary>
        /// Sale hours are stored as "hh:mm" strings for each day.
        /// GetAllowedTimeSpanWeekSalesStrongAlcohol parses and caches them, so replacing this
        /// object directly does not refresh that cache.
        /// </summary>
        [XmlElement]
        public AllowedTimeWeekSalesStrongAlcoholConfigModel AllowedTimeWeekSalesStrongAlcohol { get; set; } = AllowedTimeWeekSalesStrongAlcoholConfigModel.CreateDefaultObject();

        /// <summary>
        /// Автоматическое проставление сроков годности кег (разливного пива) при отправке информации из ЕГАИС в систему Честный знак (как только на опивание пришел акт, так и отправится информация в ЧЗ, если данной кеге еще не устанавливали срок годности).
        /// </summary>
        [XmlElement]
        public bool IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak { get; set; } = DefaultIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak;

        /// <summary>
        /// Использовать напрямую УОСУ при обработке документов расхождений и передаче закрывающих документов
        /// </summary>
        [XmlElement]
        public bool IsUseDirectOsuDocumentSubmission { get; set; }
        
        #region CertificateCommonMark

        [XmlElement]
        public string InnCommonMark { get; set; }

        [XmlElement]
        public string CertificateNameCommonMark { get; set; }

        [XmlElement]
        public DateTime? CertificateCommonMarkExpiration { get; set; }

        /// <summary>
        /// Сертификат технологического оператора "Основной".
        /// </summary>
        [XmlIgnore]
        public CertificateConfigModel CertificateCommonMark
        {
            // Built anew on each read from CertificateNameCommonMark and
            // CertificateCommonMarkExpiration. Edits to the returned object are not kept.
            get
            {
                return new CertificateConfigModel
                {
                    Name = CertificateNameCommonMark,
                    ExpirationDate = CertificateCommonMarkExpiration
                };
            }
        }

        #endregion

        /// <summary>
        /// Показывать также товары ПР (Право реализации).
        /// </summary>
        [XmlElement]
        public bool IsShowProductsWithoutDishes { get; set; }

        /// <summary>
        /// Отправлять акты использования разливного пива (АВГПВХ) согласно времени ожидания.
        /// </summary>
        [XmlElement]
        public bool IsSendKegBeerEgaisWriteOffActs { get; set; }

        /// <summary>
        /// Отправлять УПД об акцизной продукции (УПДАЛК) без учета маркировки.
        /// </summary>
        [XmlElement]
        public bool IsSendPackedBeerEgaisWriteOffActs { get; set; }

        /// <summary>
        /// Размер блока при отправке "недоливы и перелива через фискальник" на сервер формулы.
        /// </summary>
        [XmlElement]
        public short CocktailsToServerBatchSize { get; set; } = DefaultCocktailsToServerBatchSize;

        /// <summary>
        /// Задержка между отправкой блоков "недоливы и перелива через фискальник" на сервер формулы (в секундах).
        /// </summary>
        [XmlElement]
        public short CocktailsToServerSendTimeoutInSec { get; set; } = DefaultCocktailsToServerSendTimeoutInSec;

        /// <summary>
        /// Сообщать о недоливах и перелива через фискальник.
        /// </summary>
        [XmlElement]
        public bool IsUseVolumeNotifications { get; set; } = true;

        /// <summary>
        /// Время, через которое будет происходить предупреждение о недоливе или переливе через фискальник (в минутах).
        /// </summary>
        [XmlElement]
        public int VolumeNotificationPeriodicityInMinutes { get; set; } = DefaultVolumeNotificationPeriodicityInMinutes;

        /// <summary>
        /// Подготавливает конфиг плагина для работы с ним.
        /// </summary>
        public IReadOnlyList<string> Normalize()
        {
            // Corrects every bounded numeric setting in place and collects one message for each
            // value it changes. An empty result means the config was already within range. Every
            // default lies inside its own range, so a second call straight after always returns an
            // empty list.
            List<string> changes = new List<string>();

            // Storage periods use the clamping rule: too large becomes the maximum, too small
            // becomes the default. Example: 0 -> 30, 1000 -> 365.
            StorageDaysLimit = NormalizeStorageDays(
                nameof(StorageDaysLimit),
                StorageDaysLimit,
                MinStorageDaysLimit,
                MaxStorageDaysLimit,
                DefaultStorageDaysLimit,
                changes);

            // Example for strong alcohol data: 10 -> 180, 500 -> 365, 90 -> 90.
            StorageDaysLimitStrongAlcoholData = NormalizeStorageDays(
                nameof(StorageDaysLimitStrongAlcoholData),
                StorageDaysLimitStrongAlcoholData,
                MinStorageDaysLimit,
                MaxStorageDaysLimitStrongAlcoholData,
                DefaultStorageDaysLimitStrongAlcoholData,
                changes);

            // The remaining settings use the reset rule: any value outside the range, too small or
            // too large, returns to its default. Example: 0 -> 10, 120 -> 10.
            PeriodMinutesChestnyZnakDataExchange = NormalizeValue(
                nameof(PeriodMinutesChestnyZnakDataExchange),
                PeriodMinutesChestnyZnakDataExchange,
                MinPeriodMinutesChestnyZnakDataExchange,
                MaxPeriodMinutesChestnyZnakDataExchange,
                DefaultPeriodMinutesChestnyZnakDataExchange,
                changes);

            SaleTimeNotificationInMinutes = NormalizeValue(
                nameof(SaleTimeNotificationInMinutes),
                SaleTimeNotificationInMinutes,
                MinSaleTimeNotificationInMinutes,
                MaxSaleTimeNotificationInMinutes,
                DefaultSaleTimeNotificationInMinutes,
                changes);

            SaleTimeNotificationPeriodicityInMinutes = NormalizeValue(
                nameof(SaleTimeNotificationPeriodicityInMinutes),
                SaleTimeNotificationPeriodicityInMinutes,
                MinSaleTimeNotificationPeriodicityInMinutes,
                MaxSaleTimeNotificationPeriodicityInMinutes,
                DefaultSaleTimeNotificationPeriodicityInMinutes,
                changes);

            // The range is 10..1440 minutes, so the sync interval can be at most one day. An
            // out-of-range value falls back to 10.
            PeriodMinutesSyncNomenclature = NormalizeValue(
                nameof(PeriodMinutesSyncNomenclature),
                PeriodMinutesSyncNomenclature,
                MinPeriodMinutesSyncNomenclature,
                MaxPeriodMinutesSyncNomenclature,
                DefaultPeriodMinutesSyncNomenclature,
                changes);

            WaitBeforeSyncNomenclatureMinutes = NormalizeValue(
                nameof(WaitBeforeSyncNomenclatureMinutes),
                WaitBeforeSyncNomenclatureMinutes,
                MinWaitBeforeSyncNomenclatureMinutes,
                MaxWaitBeforeSyncNomenclatureMinutes,
                DefaultWaitBeforeSyncNomenclatureMinutes,
                changes);

            // Zero lies inside 0..365 and is kept; the setting's description says it means the
            // status is always checked. A negative value or one over 365 returns 180.
            NoNeedCheckExciseStampIsActiveInFrontAfterDays = NormalizeValue(
                nameof(NoNeedCheckExciseStampIsActiveInFrontAfterDays),
                NoNeedCheckExciseStampIsActiveInFrontAfterDays,
                MinNoNeedCheckExciseStampIsActiveInFrontAfterDays,
                MaxNoNeedCheckExciseStampIsActiveInFrontAfterDays,
                DefaultNoNeedCheckExciseStampIsActiveInFrontAfterDays,
                changes);

            // The range is 5..1440 minutes, so at most one day between reports. An out-of-range
            // value falls back to 60.
            TimeoutMinutesSendKegBeerEgaisWriteOffActsSync = NormalizeValue(
                nameof(TimeoutMinutesSendKegBeerEgaisWriteOffActsSync),
                TimeoutMinutesSendKegBeerEgaisWriteOffActsSync,
                MinTimeoutMinutesSendKegBeerEgaisWriteOffActsSync,
                MaxTimeoutMinutesSendKegBeerEgaisWriteOffActsSync,
                DefaultTimeoutMinutesSendKegBeerEgaisWriteOffActsSync,
                changes);

            VolumeNotificationPeriodicityInMinutes = NormalizeValue(
                nameof(VolumeNotificationPeriodicityInMinutes),
                VolumeNotificationPeriodicityInMinutes,
                MinVolumeNotificationPeriodicityInMinutes,
                MaxVolumeNotificationPeriodicityInMinutes,
                DefaultVolumeNotificationPeriodicityInMinutes,
                changes);

            // The short value widens to int for the check. The result is either the input, already
            // within 50..250, or the default 250, so the cast back to short never truncates.
            CocktailsToServerBatchSize = (short)NormalizeValue(
                nameof(CocktailsToServerBatchSize),
                CocktailsToServerBatchSize,
                MinCocktailsToServerBatchSize,
                MaxCocktailsToServerBatchSize,
                DefaultCocktailsToServerBatchSize,
                changes);

            // The same holds for the send delay: the result always lies in 0..10, with default 1.
            CocktailsToServerSendTimeoutInSec = (short)NormalizeValue(
                nameof(CocktailsToServerSendTimeoutInSec),
                CocktailsToServerSendTimeoutInSec,
                MinCocktailsToServerSendTimeoutInSec,
                MaxCocktailsToServerSendTimeoutInSec,
                DefaultCocktailsToServerSendTimeoutInSec,
                changes);

            // A new list is created on each call, so messages from earlier calls never show up
            // here.
            return changes;
        }

        /// <summary>
        /// Applies the reset-to-default rule to one setting and records any change in changes.
        /// </summary>
        private static int NormalizeValue(
            string name,
            int value,
            int min,
            int max,
            int defaultValue,
            List<string> changes)
        {
            int normalized = ToAllowedOrDefault(value, min, max, defaultValue);
            return AddChange(name, value, normalized, min, max, changes);
        }

        /// <summary>
        /// Applies the clamp-at-max rule for storage days and records any change in changes.
        /// </summary>
        private static int NormalizeStorageDays(
            string name,
            int value,
            int min,
            int max,
            int defaultValue,
            List<string> changes)
        {
            int normalized = ToAllowedStorageDays(value, min, max, defaultValue);
            return AddChange(name, value, normalized, min, max, changes);
        }

        /// <summary>
        /// Returns the normalized value for the caller to assign. Example of a message:
        /// "StorageDaysLimit: 400 -&gt; 365 (allowed range 30..365)".
        /// </summary>
        private static int AddChange(
            string name,
            int value,
            int normalized,
            int min,
            int max,
            List<string> changes)
        {
            // Compares against the input, so a value already in range gives no message.
            if (normalized != value)
                changes.Add($"{name}: {value} -> {normalized} (allowed range {min}..{max})");

            return normalized;
        }

        /// <summary>
        /// Builds the TimeSpan table for each day on the first call and returns that same
        /// dictionary afterwards. Each day must appear exactly once in the stored list, or Single
        /// throws InvalidOperationException. Each time must match "hh:mm" exactly, or ParseExact
        /// throws FormatException. A null string throws ArgumentNullException.
        /// </summary>
        public IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> GetAllowedTimeSpanWeekSalesStrongAlcohol()
        {
            // The table is built only when the cache is empty. After that, direct edits to
            // AllowedTimeWeekSalesStrongAlcohol are not seen here.
            // SetAllowedTimeWeekSalesStrongAlcohol keeps both in step.
            if (cachedAllowedTimeSpanWeekSalesStrongAlcohol == null)
                cachedAllowedTimeSpanWeekSalesStrongAlcohol = new Dictionary<DayOfWeek, StartEndTimeSpanConfigModel>
                {
                    { DayOfWeek.Monday,new StartEndTimeSpanConfigModel(
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Monday).Start,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture),
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Monday).End,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture) ) },

                    { DayOfWeek.Tuesday,new StartEndTimeSpanConfigModel(
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Tuesday).Start,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture),
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Tuesday).End,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture) ) },

                    { DayOfWeek.Wednesday,new StartEndTimeSpanConfigModel(
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Wednesday).Start,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture),
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Wednesday).End,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture) ) },

                    { DayOfWeek.Thursday,new StartEndTimeSpanConfigModel(
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Thursday).Start,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture),
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Thursday).End,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture) ) },

                    { DayOfWeek.Friday,new StartEndTimeSpanConfigModel(
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Friday).Start,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture),
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Friday).End,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture) ) },

                    { DayOfWeek.Saturday,new StartEndTimeSpanConfigModel(
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Saturday).Start,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture),
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Saturday).End,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture) ) },

                    { DayOfWeek.Sunday,new StartEndTimeSpanConfigModel(
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Sunday).Start,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture),
                        TimeSpan.ParseExact(AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol.Single(i => i.DayOfWeek == DayOfWeek.Sunday).End,TimeFormatString,System.Globalization.CultureInfo.InvariantCulture) ) },
                };
            // Returns the cached instance itself, not a copy.
            return cachedAllowedTimeSpanWeekSalesStrongAlcohol;
        }

        /// <summary>
        /// XmlSerializer ignores this field because it is not public, so a freshly loaded config
        /// starts with no cache.
        /// </summary>
        private Dictionary<DayOfWeek, StartEndTimeSpanConfigModel> cachedAllowedTimeSpanWeekSalesStrongAlcohol;
        /// <summary>
        /// Updates both the cache and the serialized strings. The dictionary must hold all seven
        /// days, or the indexer throws KeyNotFoundException. Any other entries are never read.
        /// </summary>
        public void SetAllowedTimeWeekSalesStrongAlcohol( Dictionary<DayOfWeek, StartEndTimeSpanConfigModel> allowedTimeSpanWeekSalesStrongAlcohol)
        {
            // The caller's dictionary is kept by reference. Later changes to it show up in
            // GetAllowedTimeSpanWeekSalesStrongAlcohol but not in the stored strings.
            cachedAllowedTimeSpanWeekSalesStrongAlcohol = allowedTimeSpanWeekSalesStrongAlcohol;
            // Rebuilt from Monday through Sunday, with each time written in the same "hh:mm"
            // format the getter parses, so the values read back the same after a save and load.
            // Example: 22 h 0 min is written as "22:00".
            AllowedTimeWeekSalesStrongAlcohol.AllowedTimeWeekSalesStrongAlcohol = new List<DayOfWeekAndStartEndTimeConfigModel>
            {
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Monday,allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Monday].Start.ToString(TimeFormatString),allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Monday].End.ToString(TimeFormatString) ),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Tuesday,allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Tuesday].Start.ToString(TimeFormatString),allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Tuesday].End.ToString(TimeFormatString) ),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Wednesday,allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Wednesday].Start.ToString(TimeFormatString),allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Wednesday].End.ToString(TimeFormatString) ),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Thursday,allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Thursday].Start.ToString(TimeFormatString),allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Thursday].End.ToString(TimeFormatString) ),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Friday,allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Friday].Start.ToString(TimeFormatString),allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Friday].End.ToString(TimeFormatString) ),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Saturday,allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Saturday].Start.ToString(TimeFormatString),allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Saturday].End.ToString(TimeFormatString) ),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Sunday,allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Sunday].Start.ToString(TimeFormatString),allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Sunday].End.ToString(TimeFormatString) ),
            };
        }
    }
}
