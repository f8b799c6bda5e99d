/*
 * Converts between the stored plugin Config and the view models that the settings screens bind to.
 * Three methods build per-section views for draught beer, strong alcohol and common mark. They
 * turn numbers into display strings and resolve certificates through the signer held in the shared
 * static Deps, falling back to a localized not-found message when the lookup throws.
 * ToConfigViewModel and ToConfig copy the full setting list in opposite directions, so a new
 * setting must be added to both to survive a round trip. GetStrongAlcoholConfigErrors reports, as
 * localized messages, which required strong alcohol fields are blank.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ChestnyZnak.Helpers;
    using Core.Helpers;
    using Core.LocalConfigs;
    using Dependencies;
    using Interfaces.Settings.DraughtBeer;
    using Interfaces.Settings.StrongAlcohol;
    using Interfaces.Settings.CommonMark;
    using Localization;
    using PluginSettings;
    using Settings.DraughtBeer;
    using Settings.StrongAlcohol;
    using Settings.CommonMark;

    public static class ConfigExtensions
    {
        /// <summary>
        /// Dependency set shared by every method here through static state. The first read builds a
        /// default ConfigExtensionsDependencies and keeps it. The internal setter lets code in the
        /// same assembly swap in another set, which then serves every later call until it is
        /// replaced.
        /// </summary>
        internal static IConfigExtensionsDependencies Deps
        {
            get => _deps ?? (_deps = new ConfigExtensionsDependencies());
            set => _deps = value;
        }
        /// <summary>
        /// Null until the first read or an explicit set; setting it back to null makes the next
        /// read build a fresh default.
        /// </summary>
        private static IConfigExtensionsDependencies _deps;

        /// <summary>
        /// Returns one localized message per blank required field, checking the FSRAR ID before the
        /// UTM address. If both are blank you get two messages in that order, and an empty list
        /// means both are filled. Null, empty and whitespace-only values all count as blank.
        /// </summary>
        public static ICollection<string> GetStrongAlcoholConfigErrors(this Config config)
        {
            var errors = new List<string>();

            if (string.IsNullOrWhiteSpace(config.FsrarId))
                errors.Add(UIResources.FSRARIdNotConfigured);
            
            if (string.IsNullOrWhiteSpace(config.UtmAddress))
                errors.Add(UIResources.UtmAddressNotConfigured);
            
            return errors;
        }

        /// <summary>
        /// Builds the draught beer settings view. The rounding discount name comes from the caller,
        /// while the rest is read from config or derived from the certificate lookup.
        /// </summary>
        public static IDraughtBeerSettingsViewModel ToDraughtBeerViewModel(this Config config, string discountForRoundingName)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            // Holds either the certificate description or the fallback message, so the view always
            // receives some text.
            string certificate;
            // The bare catch takes any exception, from reaching the signer or from resolving the
            // stored certificate, and turns it into the not-configured message instead of letting
            // the conversion throw.
            try
            {
                var currentCertificate = Deps.Signer.Value.CreateCertificateByNameAndExpiration(config.Certificate);
                var strCertificate = new string[]
                {
                    currentCertificate.Name,
                    currentCertificate.FullNameOwner,
                    $"{UIResources.ValidOn} {currentCertificate.ExpirationDate:dd.MM.yyy}"
                };
                // Blank name or owner lines are dropped before joining with newlines. The validity
                // line always has text, so a certificate with no owner shows as two lines: name,
                // then validity. The "yyy" specifier means a year of at least three digits, so
                // four-digit years print in full.
                certificate = string.Join("\n", strCertificate.Where(s => !string.IsNullOrWhiteSpace(s)));
            }
            catch
            {
                certificate = UIResources.CertificateNotConfiguredOrNotFound;
            }

            // The exchange period and the storage limit become strings via ToString, which uses
            // the current culture; all other values are copied unchanged.
            return new DraughtBeerSettingsViewModel()
            {
                Inn = config.Inn,
                Kpp = config.Kpp,
                FiasId = config.FiasId,
                Certificate = certificate,
                ChestnyZnakDataExchangePeriodMinutes = config.PeriodMinutesChestnyZnakDataExchange.ToString(),
                StorageDaysLimit = config.StorageDaysLimit.ToString(),
                ChestnyZnakAddressV3 = config.ChestnyZnakAddressV3,
                ChestnyZnakAddressV4 = config.ChestnyZnakAddressV4,
                UseVersionWithLoadTTK = config.UseVersionWithLoadTTK,
                IsDiscountUseForRounding = config.IsDiscountUseForRounding,
                DiscountForRoundingName = discountForRoundingName,
                IsUseKegExpirationToChestnyZnak = config.IsUseKegExpirationToChestnyZnak,
                IsShowProductsWithoutDishes = config.IsShowProductsWithoutDishes,
                IsAutoSyncNomenclature = config.IsAutoSyncNomenclature,
                IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak
            };
        }

        /// <summary>
        /// Builds the strong alcohol settings view and condenses the weekly allowed sale times into
        /// one display string.
        /// </summary>
        public static IStrongAlcoholSettingsViewModel ToStrongAlcoholViewModel(this Config config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            
            var intervals = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();
            // The schedule collapses to one range only when every day shares a single start and a
            // single end, and the two are checked separately. For example, all days 10:00 to 22:00
            // become "10:00 - 22:00", read from the Monday entry, while one day ending at 23:00
            // switches to the per-day text. With no entries both distinct counts are zero, so the
            // per-day branch is used.
            var strTimeSpan = intervals.Values.Select(v => v.Start).Distinct().Count() == 1 &&
                              intervals.Values.Select(v => v.End).Distinct().Count() == 1
                ? $"{intervals[DayOfWeek.Monday].Start:hh\\:mm} - {intervals[DayOfWeek.Monday].End:hh\\:mm}"
                : intervals.GetStringValueForAllDaysOfWeek();

            return new StrongAlcoholSettingsViewModel()
            {
                FsrarId = config.FsrarId,
                UtmAddress = config.UtmAddress,
                IsCocktailsByTechCard = config.IsCocktailsByTechCard,
                IsNeedStrongAlcoholSaleByTimeControl = config.IsNeedStrongAlcoholSaleByTimeControl,
                SaleTimeNotificationInMinutes = config.SaleTimeNotificationInMinutes,
                SaleTimeNotificationPeriodicityInMinutes = config.SaleTimeNotificationPeriodicityInMinutes,
                SaleTimeControlSpan = strTimeSpan,
                IsCheckExciseStampActivityInUtm = config.IsCheckExciseStampActivityInUtm,
                IsCheckExciseStampActivityInFront = config.IsCheckExciseStampActivityInFront,
                IsShowProductsWithoutDishes = config.IsShowProductsWithoutDishes,
                IsAutoSyncNomenclature = config.IsAutoSyncNomenclature,
                IsUseVolumeNotifications = config.IsUseVolumeNotifications
            };
        }
        
        /// <summary>
        /// Follows the draught beer certificate pattern but reads the separate common mark
        /// certificate, so the two sections can show different certificates. IsUseCommonMark feeds
        /// the view's IsUseCateringMark.
        /// </summary>
        public static ICommonMarkSettingsViewModel ToCommonMarkViewModel(this Config config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            
            string certificate;
            
            // Any exception here falls back to the not-configured text, exactly as in
            // ToDraughtBeerViewModel.
            try
            {
                var currentCertificateCommonMark = Deps.Signer.Value.CreateCertificateByNameAndExpiration(config.CertificateCommonMark);
                var strCertificateCommonMark = new string[]
                {
                    currentCertificateCommonMark.Name,
                    currentCertificateCommonMark.FullNameOwner,
                    $"{UIResources.ValidOn} {currentCertificateCommonMark.ExpirationDate:dd.MM.yyy}"
                };
                certificate = string.Join("\n", strCertificateCommonMark.Where(s => !string.IsNullOrWhiteSpace(s)));
            }
            catch
            {
                certificate = UIResources.CertificateNotConfiguredOrNotFound;
            }
            
            return new CommonMarkSettingsViewModel()
            {
                IsUseCateringMark = config.IsUseCommonMark,
                IsUseBeerSettingsInCommonMark = config.IsUseBeerSettingsInCommonMark,
                Inn = config.InnCommonMark,
                Certificate = certificate,
                IsUseDirectOsuDocumentSubmission = config.IsUseDirectOsuDocumentSubmission,
            };
        }

        /// <summary>
        /// Builds the full editable view model. Both branches pass the same settings by position,
        /// so their order must match the ConfigViewModel constructor parameters. The only
        /// difference is that a non-null deps goes in as the last argument, while a null deps
        /// selects the constructor without it.
        /// </summary>
        public static ConfigViewModel ToConfigViewModel(this Config config, Dependencies.IConfigViewModelDependencies deps = null)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            if (deps == null)
            {
                // The certificate is passed here as the stored name and expiration, not resolved
                // through the signer as in the per-section views.
                return new ConfigViewModel(config.Inn,
                    config.Kpp,
                    config.FiasId,
                    config.FsrarId,
                    config.UtmAddress,
                    config.CertificateName,
                    config.CertificateExpiration,
                    config.StorageDaysLimit,
                    config.StorageDaysLimitStrongAlcoholData,
                    config.ChestnyZnakAddressV3,
                    config.ChestnyZnakAddressV4,
                    config.PeriodMinutesChestnyZnakDataExchange,
                    config.UseVersionWithLoadTTK,
                    config.IsDiscountUseForRounding,
                    config.DiscountForRoundingId,
                    config.IsUseDraughtBeer,
                    config.IsUseStrongAlcohol,
                    config.IsUsePackedBeer,
                    config.IsUseCommonMark,
                    config.IsCocktailsByTechCard,
                    config.IsNeedStrongAlcoholSaleByTimeControl,
                    config.SaleTimeNotificationInMinutes,
                    config.SaleTimeNotificationPeriodicityInMinutes,
                    config.IsUseDirectOsuDocumentSubmission,
                    config.IsAutoSyncNomenclature,
                    config.PeriodMinutesSyncNomenclature,
                    config.WaitBeforeSyncNomenclatureMinutes,
                    config.IsUseBeerSettingsInCommonMark,
                    config.InnCommonMark,
                    config.CertificateNameCommonMark,
                    config.CertificateCommonMarkExpiration,
                    config.IsUseKegExpirationToChestnyZnak,
                    config.IsShowProductsWithoutDishes,
                    config.IsCheckExciseStampActivityInUtm,
                    config.IsCheckExciseStampActivityInFront,
                    config.NoNeedCheckExciseStampIsActiveInFrontAfterDays,
                    config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
                    config.AllowedTimeWeekSalesStrongAlcohol,
                    config.IsSendKegBeerEgaisWriteOffActs,
                    config.TimeoutMinutesSendKegBeerEgaisWriteOffActsSync,
                    config.IsSendPackedBeerEgaisWriteOffActs,
                    config.Terminals,
                    config.IsAllTerminalsSelected,
                    config.IsUseVolumeNotifications,
                    config.VolumeNotificationPeriodicityInMinutes);
            }
            else
            {
                // Keep this list identical to the one above. A setting added to only one branch
                // would be set or lost depending on whether the caller passed deps.
                return new ConfigViewModel(config.Inn,
                    config.Kpp,
                    config.FiasId,
                    config.FsrarId,
                    config.UtmAddress,
                    config.CertificateName,
                    config.CertificateExpiration,
                    config.StorageDaysLimit,
                    config.StorageDaysLimitStrongAlcoholData,
                    config.ChestnyZnakAddressV3,
                    config.ChestnyZnakAddressV4,
                    config.PeriodMinutesChestnyZnakDataExchange,
                    config.UseVersionWithLoadTTK,
                    config.IsDiscountUseForRounding,
                    config.DiscountForRoundingId,
                    config.IsUseDraughtBeer,
                    config.IsUseStrongAlcohol,
                    config.IsUsePackedBeer,
                    config.IsUseCommonMark,
                    config.IsCocktailsByTechCard,
                    config.IsNeedStrongAlcoholSaleByTimeControl,
                    config.SaleTimeNotificationInMinutes,
                    config.SaleTimeNotificationPeriodicityInMinutes,
                    config.IsUseDirectOsuDocumentSubmission,
                    config.IsAutoSyncNomenclature,
                    config.PeriodMinutesSyncNomenclature,
                    config.WaitBeforeSyncNomenclatureMinutes,
                    config.IsUseBeerSettingsInCommonMark,
                    config.InnCommonMark,
                    config.CertificateNameCommonMark,
                    config.CertificateCommonMarkExpiration,
                    config.IsUseKegExpirationToChestnyZnak,
                    config.IsShowProductsWithoutDishes,
                    config.IsCheckExciseStampActivityInUtm,
                    config.IsCheckExciseStampActivityInFront,
                    config.NoNeedCheckExciseStampIsActiveInFrontAfterDays,
                    config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
                    config.AllowedTimeWeekSalesStrongAlcohol,
                    config.IsSendKegBeerEgaisWriteOffActs,
                    config.TimeoutMinutesSendKegBeerEgaisWriteOffActsSync,
                    config.IsSendPackedBeerEgaisWriteOffActs,
                    config.Terminals,
                    config.IsAllTerminalsSelected,
                    config.IsUseVolumeNotifications,
                    config.VolumeNotificationPeriodicityInMinutes,
                    deps);
            }
        }

        /// <summary>
        /// Reverses ToConfigViewModel by writing each setting into a new Config. Only the
        /// properties assigned here are set. Any Config property missing from this list keeps
        /// whatever value Config's own initialization gives it, so check it when adding settings.
        /// </summary>
        public static Config ToConfig(this ConfigViewModel config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            
            return new Config()
            {
                Inn = config.Inn,
                Kpp = config.Kpp,
                FiasId = config.FiasId,
                FsrarId = config.FsrarId,
                UtmAddress = config.UtmAddress,
                CertificateName = config.CertificateName,
                CertificateExpiration = config.CertificateExpiration,
                StorageDaysLimit = config.StorageDaysLimit,
                StorageDaysLimitStrongAlcoholData = config.StorageDaysLimitStrongAlcoholData,
                ChestnyZnakAddressV3 = config.ChestnyZnakAddressV3,
                ChestnyZnakAddressV4 = config.ChestnyZnakAddressV4,
                PeriodMinutesChestnyZnakDataExchange = config.PeriodMinutesChestnyZnakDataExchange,
                UseVersionWithLoadTTK = config.UseVersionWithLoadTTK,
                IsDiscountUseForRounding = config.IsDiscountUseForRounding,
                DiscountForRoundingId = config.DiscountForRoundingId,
                IsUseDraughtBeer = config.IsUseDraughtBeer,
                IsUseStrongAlcohol = config.IsUseStrongAlcohol,
                IsUsePackedBeer = config.IsUsePackedBeer,
                IsUseCommonMark = config.IsUseCommonMark,
                IsCocktailsByTechCard = config.IsCocktailsByTechCard,
                IsNeedStrongAlcoholSaleByTimeControl = config.IsNeedStrongAlcoholSaleByTimeControl,
                SaleTimeNotificationInMinutes = config.SaleTimeNotificationInMinutes,
                SaleTimeNotificationPeriodicityInMinutes = config.SaleTimeNotificationPeriodicityInMinutes,
                IsUseDirectOsuDocumentSubmission = config.IsUseDirectOsuDocumentSubmission,
                IsAutoSyncNomenclature = config.IsAutoSyncNomenclature,
                PeriodMinutesSyncNomenclature = config.PeriodMinutesSyncNomenclature,
                WaitBeforeSyncNomenclatureMinutes = config.WaitBeforeSyncNomenclatureMinutes,
                IsUseBeerSettingsInCommonMark = config.IsUseBeerSettingsInCommonMark, 
                InnCommonMark = config.InnCommonMark,
                CertificateNameCommonMark = config.CertificateNameCommonMark,
                CertificateCommonMarkExpiration = config.CertificateCommonMarkExpiration,
                IsUseKegExpirationToChestnyZnak = config.IsUseKegExpirationToChestnyZnak,
                IsShowProductsWithoutDishes = config.IsShowProductsWithoutDishes,
                IsCheckExciseStampActivityInUtm = config.IsCheckExciseStampActivityInUtm,
                IsCheckExciseStampActivityInFront = config.IsCheckExciseStampActivityInFront,
                NoNeedCheckExciseStampIsActiveInFrontAfterDays = config.NoNeedCheckExciseStampIsActiveInFrontAfterDays,
                IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
                AllowedTimeWeekSalesStrongAlcohol = config.AllowedTimeWeekSalesStrongAlcohol,
                IsSendKegBeerEgaisWriteOffActs = config.IsSendKegBeerEgaisWriteOffActs,
                TimeoutMinutesSendKegBeerEgaisWriteOffActsSync = config.TimeoutMinutesSendKegBeerEgaisWriteOffActsSync,
                IsSendPackedBeerEgaisWriteOffActs = config.IsSendPackedBeerEgaisWriteOffActs,
                Terminals = config.Terminals,
                IsAllTerminalsSelected = config.IsAllTerminalsSelected,
                IsUseVolumeNotifications = config.IsUseVolumeNotifications,
                VolumeNotificationPeriodicityInMinutes = config.VolumeNotificationPeriodicityInMinutes
            };
        }
    }
}
