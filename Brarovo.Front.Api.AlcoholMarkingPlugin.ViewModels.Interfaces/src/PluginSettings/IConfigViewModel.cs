/*
 * A view of the plugin configuration shown by the settings pages. It covers organisation ids,
 * EGAIS and ChestnyZnak connection data, certificates, storage limits, module switches, sale-time
 * control, nomenclature sync, the terminal list and notification timings. Only the two common-mark
 * certificate members have setters.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings
{
    public interface IConfigViewModel
    {
        string Inn { get; }
        string Kpp { get; }

        string FiasId { get; }
        string FsrarId { get; }
        string UtmAddress { get; }

        string CertificateName { get; }
        string CertificateUserFriendlyName { get; }
        /// <summary>
        /// Nullable, so a certificate with no known expiry reads as null.
        /// </summary>
        DateTime? CertificateExpiration { get; }

        /// <summary>
        /// Storage limits are in days, as plain ints with no range enforced by this interface.
        /// </summary>
        int StorageDaysLimit { get; }
        int StorageDaysLimitStrongAlcoholData { get; }

        string ChestnyZnakAddressV3 { get; }
        string ChestnyZnakAddressV4 { get; }
        /// <summary>
        /// Periods, timeouts and waits are ints whose unit is in the name: minutes here and below,
        /// and days for NoNeedCheckExciseStampIsActiveInFrontAfterDays.
        /// </summary>
        int PeriodMinutesChestnyZnakDataExchange { get; }

        bool UseVersionWithLoadTTK { get; }
        bool IsDiscountUseForRounding { get; }
        /// <summary>
        /// The nullable id sits beside IsDiscountUseForRounding; the flag being true does not by
        /// itself guarantee that an id is set.
        /// </summary>
        Guid? DiscountForRoundingId { get; }
        string DiscountUserFriendlyName { get; }

        bool IsUseDraughtBeer { get; }
        bool IsUseStrongAlcohol { get; }
        bool IsUsePackedBeer { get; }
        bool IsUseCommonMark { get; }

        bool IsCocktailsByTechCard { get; }

        bool IsNeedStrongAlcoholSaleByTimeControl { get; }
        int SaleTimeNotificationInMinutes { get; }
        int SaleTimeNotificationPeriodicityInMinutes { get; }


        bool IsUseDirectOsuDocumentSubmission { get; }
        bool IsAutoSyncNomenclature { get; }
        int PeriodMinutesSyncNomenclature { get; }
        int WaitBeforeSyncNomenclatureMinutes { get; }

        bool IsUseBeerSettingsInCommonMark { get; }
        string InnCommonMark { get; }

        /// <summary>
        /// Unlike every other member, these two can be written, so a settings page can store the
        /// chosen common-mark certificate and its expiry directly on the config.
        /// </summary>
        string CertificateNameCommonMark { get; set; }
        DateTime? CertificateCommonMarkExpiration { get; set; }
        string CertificateCommonMarkUserFriendlyName { get; }

        bool IsUseKegExpirationToChestnyZnak { get; }

        bool IsShowProductsWithoutDishes { get; }

        bool IsCheckExciseStampActivityInUtm { get; }
        bool IsCheckExciseStampActivityInFront { get; }
        int NoNeedCheckExciseStampIsActiveInFrontAfterDays { get; }
        bool IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak { get; }
        bool IsSendKegBeerEgaisWriteOffActs { get; }
        int TimeoutMinutesSendKegBeerEgaisWriteOffActsSync { get; }

        bool IsSendPackedBeerEgaisWriteOffActs { get; }

        /// <summary>
        /// The per-terminal list and IsAllTerminalsSelected are separate values, so whoever fills
        /// them decides how they agree.
        /// </summary>
        List<TerminalConfigModel> Terminals { get; }
        bool IsAllTerminalsSelected { get; }
        bool IsUseVolumeNotifications { get; }
        int VolumeNotificationPeriodicityInMinutes { get; }
    }
}
