/*
 * Builds a Config from the values passed in and exposes it as bindable properties: most are
 * read-only, and a set of flags and the common-mark certificate fields are writable. Every setter
 * goes through Save. Save asks the host for this terminal's id and main flag, hands the change to
 * the config service's UpdateConfig, and only then applies the same lambda to the local copy and
 * raises that property's notification. The local copy therefore shows the settings as last seen or
 * changed here, and Update replaces it wholesale when the caller has a fresher read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings
{
    /// <summary>
    /// The settings window's copy of the config, shared by all its pages. A flag a page flips
    /// (ReflectionHelper.InvertBoolProperty on the setting named by the page's command parameter)
    /// is saved to the config service at once; a failed save throws and leaves the value as it was.
    /// IsLastSettingSaved tells whether the last flip was saved. Update shows a config read again.
    /// </summary>
    public sealed class ConfigViewModel : BindableBase, IConfigViewModel
    {
        /// <summary>
        /// Dependencies are reached through Value at each use.
        /// </summary>
        private readonly IConfigViewModelDependencies deps;
        /// <summary>
        /// Replaced by Update and changed in place by Save. Every getter reads it, so it is never
        /// null: the constructor always sets it and Update refuses null.
        /// </summary>
        private Config config;

        /// <summary>
        /// Each argument goes into the matching Config property. The terminals list is stored as
        /// the same instance the caller passed.
        /// </summary>
        public ConfigViewModel(string inn, string kpp, string fiasId, string fsrarId, string utmAddress,
            string certificateName, DateTime? certificateExpiration, int storageDaysLimit, int storageDaysLimitStrongAlcoholData,
            string chestnyZnakAddressV3, string chestnyZnakAddressV4, int periodMinutesChestnyZnakDataExchange,
            bool useVersionWithLoadTTK, bool isDiscountUseForRounding, Guid? discountForRoundingId, bool isUseDraughtBeer,
            bool isUseStrongAlcohol, bool isUsePackedBeer, bool isUseCommonMark, bool isCocktailsByTechCard,
            bool isNeedStrongAlcoholSaleByTimeControl, int saleTimeNotificationInMinutes, int saleTimeNotificationPeriodicityInMinutes,
            bool isUseDirectOsuDocumentSubmission, bool isAutoSyncNomenclature, int periodMinutesSyncNomenclature,
            int waitBeforeSyncNomenclatureMinutes, bool isUseBeerSettingsInCommonMark, string innCommonMark,
            string certificateNameCommonMark, DateTime? certificateCommonMarkExpiration, bool isUseKegExpirationToChestnyZnak,
            bool isShowProductsWithoutDishes, bool isCheckExciseStampActivityInUtm, bool isCheckExciseStampActivityInFront,
            int noNeedCheckExciseStampIsActiveInFrontAfterDays, bool isAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
            AllowedTimeWeekSalesStrongAlcoholConfigModel allowedTimeWeekSalesStrongAlcohol, bool isSendKegBeerEgaisWriteOffActs,
            int timeoutMinutesSendKegBeerEgaisWriteOffActsSync, bool isSendPackedBeerEgaisWriteOffActs,
            List<TerminalConfigModel> terminals, bool isAllTerminalsSelected, bool isUseVolumeNotifications,
            int volumeNotificationPeriodicityInMinutes, IConfigViewModelDependencies deps = null)
        {
            // A default dependency set is created when none is injected.
            this.deps = deps ?? new ConfigViewModelDependencies();
            // An object initializer runs after Config's parameterless constructor, so any property
            // not listed keeps whatever that constructor set.
            config = new Config
            {
                Inn = inn, Kpp = kpp, FiasId = fiasId, FsrarId = fsrarId, UtmAddress = utmAddress,
                CertificateName = certificateName, CertificateExpiration = certificateExpiration,
                StorageDaysLimit = storageDaysLimit, StorageDaysLimitStrongAlcoholData = storageDaysLimitStrongAlcoholData,
                ChestnyZnakAddressV3 = chestnyZnakAddressV3, ChestnyZnakAddressV4 = chestnyZnakAddressV4,
                PeriodMinutesChestnyZnakDataExchange = periodMinutesChestnyZnakDataExchange,
                UseVersionWithLoadTTK = useVersionWithLoadTTK, IsDiscountUseForRounding = isDiscountUseForRounding,
                DiscountForRoundingId = discountForRoundingId, IsUseDraughtBeer = isUseDraughtBeer,
                IsUseStrongAlcohol = isUseStrongAlcohol, IsUsePackedBeer = isUsePackedBeer, IsUseCommonMark = isUseCommonMark,
                IsCocktailsByTechCard = isCocktailsByTechCard, IsNeedStrongAlcoholSaleByTimeControl = isNeedStrongAlcoholSaleByTimeControl,
                SaleTimeNotificationInMinutes = saleTimeNotificationInMinutes,
                SaleTimeNotificationPeriodicityInMinutes = saleTimeNotificationPeriodicityInMinutes,
                IsUseDirectOsuDocumentSubmission = isUseDirectOsuDocumentSubmission, IsAutoSyncNomenclature = isAutoSyncNomenclature,
                PeriodMinutesSyncNomenclature = periodMinutesSyncNomenclature,
                WaitBeforeSyncNomenclatureMinutes = waitBeforeSyncNomenclatureMinutes,
                IsUseBeerSettingsInCommonMark = isUseBeerSettingsInCommonMark, InnCommonMark = innCommonMark,
                CertificateNameCommonMark = certificateNameCommonMark, CertificateCommonMarkExpiration = certificateCommonMarkExpiration,
                IsUseKegExpirationToChestnyZnak = isUseKegExpirationToChestnyZnak, IsShowProductsWithoutDishes = isShowProductsWithoutDishes,
                IsCheckExciseStampActivityInUtm = isCheckExciseStampActivityInUtm,
                IsCheckExciseStampActivityInFront = isCheckExciseStampActivityInFront,
                NoNeedCheckExciseStampIsActiveInFrontAfterDays = noNeedCheckExciseStampIsActiveInFrontAfterDays,
                IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = isAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
                AllowedTimeWeekSalesStrongAlcohol = allowedTimeWeekSalesStrongAlcohol,
                IsSendKegBeerEgaisWriteOffActs = isSendKegBeerEgaisWriteOffActs,
                TimeoutMinutesSendKegBeerEgaisWriteOffActsSync = timeoutMinutesSendKegBeerEgaisWriteOffActsSync,
                IsSendPackedBeerEgaisWriteOffActs = isSendPackedBeerEgaisWriteOffActs, Terminals = terminals,
                IsAllTerminalsSelected = isAllTerminalsSelected, IsUseVolumeNotifications = isUseVolumeNotifications,
                VolumeNotificationPeriodicityInMinutes = volumeNotificationPeriodicityInMinutes
            };
        }

        /// <summary>True when the last flag flipped here was saved to the config service.</summary>
        public bool IsLastSettingSaved { get; private set; }

        /// <summary>Shows the given config (read again after an operation) on every page.</summary>
        public void Update(Config newSettings)
        {
            // Null is refused so the getters can keep reading config without null checks.
            config = newSettings ?? throw new ArgumentNullException(nameof(newSettings));
            // An empty name refreshes every bound property, including derived ones such as the
            // certificate display names.
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Saves one change through the config service first and only then shows it, so a save that
        /// throws changes nothing here.
        /// </summary>
        private void Save(Action<Config> apply, [CallerMemberName] string propertyName = null)
        {
            // Cleared first so that a throw below leaves it false.
            IsLastSettingSaved = false;
            // The host's terminal settings identify the terminal and whether it is the main one
            // for the service's save.
            var terminal = deps.PluginOperations.Value.GetHostTerminalSettings();
            // The lambda goes to the service first. If this throws, the lines below do not run, so
            // the local copy, the log and the notifications all stay as they were.
            deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal), apply);
            // The same lambda then updates the local copy, so the window matches the saved change
            // without another read.
            apply(config);
            IsLastSettingSaved = true;
            deps.Log.Value.Info($"{propertyName} changed in the settings window.");
            // propertyName comes from CallerMemberName, so when called from a setter it is that
            // property's name, for example IsUseDraughtBeer. Only that one name is raised.
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// A blank or whitespace name shows the not-configured text. A name with an expiry gets a
        /// second line with the localized valid-on text and the date as day.month.year. A name
        /// alone is shown as it is.
        /// </summary>
        private static string ToUserFriendlyName(string certificateName, DateTime? expiration) =>
            string.IsNullOrWhiteSpace(certificateName) ? UIResources.CertificateNotConfiguredOrNotFound
                : expiration.HasValue ? $"{certificateName}\n{UIResources.ValidOn} {expiration:dd.MM.yyyy}" : certificateName;

        /// <summary>
        /// Read-only values change only through the constructor or Update.
        /// </summary>
        public string Inn => config.Inn;
        public string Kpp => config.Kpp;
        public string FiasId => config.FiasId;
        public string FsrarId => config.FsrarId;
        public string UtmAddress => config.UtmAddress;
        public string CertificateName => config.CertificateName;
        /// <summary>
        /// Recomputed on each read from the certificate name and its expiry.
        /// </summary>
        public string CertificateUserFriendlyName => ToUserFriendlyName(config.CertificateName, config.CertificateExpiration);
        public DateTime? CertificateExpiration => config.CertificateExpiration;
        public int StorageDaysLimit => config.StorageDaysLimit;
        public int StorageDaysLimitStrongAlcoholData => config.StorageDaysLimitStrongAlcoholData;
        public string ChestnyZnakAddressV3 => config.ChestnyZnakAddressV3;
        public string ChestnyZnakAddressV4 => config.ChestnyZnakAddressV4;
        public int PeriodMinutesChestnyZnakDataExchange => config.PeriodMinutesChestnyZnakDataExchange;
        /// <summary>
        /// Writable flags save at once through Save, and their getters always read the local copy.
        /// </summary>
        public bool UseVersionWithLoadTTK { get => config.UseVersionWithLoadTTK; set => Save(c => c.UseVersionWithLoadTTK = value); }
        public bool IsDiscountUseForRounding { get => config.IsDiscountUseForRounding; set => Save(c => c.IsDiscountUseForRounding = value); }
        public Guid? DiscountForRoundingId => config.DiscountForRoundingId;
        /// <summary>
        /// Looked up through the host on each read. Null when no discount is set or the lookup
        /// finds none.
        /// </summary>
        public string DiscountUserFriendlyName => config.DiscountForRoundingId.HasValue
            ? deps.PluginOperations.Value.TryGetDiscountTypeById(config.DiscountForRoundingId.Value)?.Name : null;
        public bool IsUseDraughtBeer { get => config.IsUseDraughtBeer; set => Save(c => c.IsUseDraughtBeer = value); }
        public bool IsUseStrongAlcohol { get => config.IsUseStrongAlcohol; set => Save(c => c.IsUseStrongAlcohol = value); }
        public bool IsUsePackedBeer { get => config.IsUsePackedBeer; set => Save(c => c.IsUsePackedBeer = value); }
        public bool IsUseCommonMark { get => config.IsUseCommonMark; set => Save(c => c.IsUseCommonMark = value); }
        public bool IsCocktailsByTechCard { get => config.IsCocktailsByTechCard; set => Save(c => c.IsCocktailsByTechCard = value); }
        public bool IsNeedStrongAlcoholSaleByTimeControl
        {
            get => config.IsNeedStrongAlcoholSaleByTimeControl;
            set => Save(c => c.IsNeedStrongAlcoholSaleByTimeControl = value);
        }
        public int SaleTimeNotificationInMinutes => config.SaleTimeNotificationInMinutes;
        public int SaleTimeNotificationPeriodicityInMinutes => config.SaleTimeNotificationPeriodicityInMinutes;
        public bool IsUseDirectOsuDocumentSubmission
        {
            get => config.IsUseDirectOsuDocumentSubmission;
            set => Save(c => c.IsUseDirectOsuDocumentSubmission = value);
        }
        public bool IsAutoSyncNomenclature { get => config.IsAutoSyncNomenclature; set => Save(c => c.IsAutoSyncNomenclature = value); }
        public int PeriodMinutesSyncNomenclature => config.PeriodMinutesSyncNomenclature;
        public int WaitBeforeSyncNomenclatureMinutes => config.WaitBeforeSyncNomenclatureMinutes;
        public bool IsUseBeerSettingsInCommonMark
        {
            get => config.IsUseBeerSettingsInCommonMark;
            set => Save(c => c.IsUseBeerSettingsInCommonMark = value);
        }
        public string InnCommonMark => config.InnCommonMark;
        /// <summary>
        /// Setting the certificate name saves the same way the flags do.
        /// </summary>
        public string CertificateNameCommonMark { get => config.CertificateNameCommonMark; set => Save(c => c.CertificateNameCommonMark = value); }
        /// <summary>
        /// The expiry setter also saves at once through Save.
        /// </summary>
        public DateTime? CertificateCommonMarkExpiration
        {
            get => config.CertificateCommonMarkExpiration;
            set => Save(c => c.CertificateCommonMarkExpiration = value);
        }
        /// <summary>
        /// Built by the same three-case formatter as the main certificate's display name.
        /// </summary>
        public string CertificateCommonMarkUserFriendlyName =>
            ToUserFriendlyName(config.CertificateNameCommonMark, config.CertificateCommonMarkExpiration);
        public bool IsUseKegExpirationToChestnyZnak
        {
            get => config.IsUseKegExpirationToChestnyZnak;
            set => Save(c => c.IsUseKegExpirationToChestnyZnak = value);
        }
        public bool IsShowProductsWithoutDishes { get => config.IsShowProductsWithoutDishes; set => Save(c => c.IsShowProductsWithoutDishes = value); }
        public bool IsCheckExciseStampActivityInUtm
        {
            get => config.IsCheckExciseStampActivityInUtm;
            set => Save(c => c.IsCheckExciseStampActivityInUtm = value);
        }
        public bool IsCheckExciseStampActivityInFront => config.IsCheckExciseStampActivityInFront;
        public int NoNeedCheckExciseStampIsActiveInFrontAfterDays => config.NoNeedCheckExciseStampIsActiveInFrontAfterDays;
        public bool IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak
        {
            get => config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak;
            set => Save(c => c.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = value);
        }
        /// <summary>
        /// Returns the stored sale-hours object itself, so changes made through it reach the local
        /// copy without going through Save.
        /// </summary>
        public AllowedTimeWeekSalesStrongAlcoholConfigModel AllowedTimeWeekSalesStrongAlcohol => config.AllowedTimeWeekSalesStrongAlcohol;
        public bool IsSendKegBeerEgaisWriteOffActs => config.IsSendKegBeerEgaisWriteOffActs;
        public int TimeoutMinutesSendKegBeerEgaisWriteOffActsSync => config.TimeoutMinutesSendKegBeerEgaisWriteOffActsSync;
        public bool IsSendPackedBeerEgaisWriteOffActs => config.IsSendPackedBeerEgaisWriteOffActs;
        /// <summary>
        /// Returns the stored list itself, so changes to it bypass Save and the config service.
        /// </summary>
        public List<TerminalConfigModel> Terminals => config.Terminals;
        public bool IsAllTerminalsSelected => config.IsAllTerminalsSelected;
        /// <summary>
        /// Like the other writable flags, this saves at once, and a failed save throws and leaves
        /// the value unchanged.
        /// </summary>
        public bool IsUseVolumeNotifications { get => config.IsUseVolumeNotifications; set => Save(c => c.IsUseVolumeNotifications = value); }
        public int VolumeNotificationPeriodicityInMinutes => config.VolumeNotificationPeriodicityInMinutes;
    }
}
