/*
 * Converts the stored plugin Config into the view models shown on the settings screens, and back
 * again. The three section converters build display models, turning certificates and sale hours
 * into readable text. ToConfigViewModel and ToConfig form the editable round trip, so a setting
 * added to Config has to be carried through both to survive a save. GetStrongAlcoholConfigErrors
 * is a separate check that lists which of the two strong-alcohol connection fields are still
 * blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Extensions
{
	public static class ConfigExtensions
	{
		/// <summary>
		/// Returns one localized message per missing setting, FSRAR id first and then UTM address;
		/// an empty list means both are set.
		/// </summary>
		public static ICollection<string> GetStrongAlcoholConfigErrors(this Config config)
		{
			List<string> list = new List<string>();
			// IsNullOrWhiteSpace treats null, empty and whitespace-only values alike, so a value
			// of only spaces is reported as not configured.
			if (string.IsNullOrWhiteSpace(config.FsrarId))
			{
				list.Add(UIResources.FSRARIdNotConfigured);
			}
			if (string.IsNullOrWhiteSpace(config.UtmAddress))
			{
				list.Add(UIResources.UtmAddressNotConfigured);
			}
			return list;
		}

		/// <summary>
		/// discountForRoundingName is passed in because Config holds only DiscountForRoundingId;
		/// the name is not looked up here.
		/// </summary>
		public static IDraughtBeerSettingsViewModel ToDraughtBeerViewModel(this Config config, string discountForRoundingName)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			string certificate;
			// Every exception from the certificate lookup or formatting is swallowed and replaced
			// by the not-configured text, so the settings view model is still built.
			try
			{
				Certificate certificateByNameAndExpiration = Signer.CreateCertificateByNameAndExpiration(config.Certificate);
				// Blank name or owner lines are dropped, but the validity line always carries its
				// prefix, so at least one line remains. An expiry of 5 March 2025 renders as
				// "05.03.2025", since the three-letter year pattern still prints all four digits.
				certificate = string.Join("\n", new string[]
				{
					certificateByNameAndExpiration.Name,
					certificateByNameAndExpiration.FullNameOwner,
					$"{UIResources.ValidOn} {certificateByNameAndExpiration.ExpirationDate:dd.MM.yyy}"
				}.Where((string s) => !string.IsNullOrWhiteSpace(s)));
			}
			catch
			{
				certificate = UIResources.CertificateNotConfiguredOrNotFound;
			}
			// The two numeric settings are turned into strings for the text fields, formatted with
			// the current culture.
			return new DraughtBeerSettingsViewModel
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
		/// Unlike the other two sections, no certificate is shown here; this section is described
		/// by FSRAR id, UTM address and the sale-hours text built below.
		/// </summary>
		public static IStrongAlcoholSettingsViewModel ToStrongAlcoholViewModel(this Config config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> allowedTimeSpanWeekSalesStrongAlcohol = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();
			// A single "hh:mm - hh:mm" range is shown only when all days share one start and all
			// days share one end, and Monday is then read as the shared value. If every day runs
			// from 08:00 to 23:00, the text is "08:00 - 23:00". If any day differs, or the table
			// is empty so no distinct count is 1, the helper writes per-day text instead. The
			// backslash escapes the colon, which TimeSpan custom formats require.
			string saleTimeControlSpan = (allowedTimeSpanWeekSalesStrongAlcohol.Values.Select((StartEndTimeSpanConfigModel v) => v.Start).Distinct().Count() == 1 && allowedTimeSpanWeekSalesStrongAlcohol.Values.Select((StartEndTimeSpanConfigModel v) => v.End).Distinct().Count() == 1) ? $"{allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Monday].Start:hh\\:mm} - {allowedTimeSpanWeekSalesStrongAlcohol[DayOfWeek.Monday].End:hh\\:mm}" : AllowedTimeSpanWeekSalesStrongAlcoholHelper.GetStringValueForAllDaysOfWeek(allowedTimeSpanWeekSalesStrongAlcohol);
			return new StrongAlcoholSettingsViewModel
			{
				FsrarId = config.FsrarId,
				UtmAddress = config.UtmAddress,
				IsCocktailsByTechCard = config.IsCocktailsByTechCard,
				IsNeedStrongAlcoholSaleByTimeControl = config.IsNeedStrongAlcoholSaleByTimeControl,
				SaleTimeNotificationInMinutes = config.SaleTimeNotificationInMinutes,
				SaleTimeNotificationPeriodicityInMinutes = config.SaleTimeNotificationPeriodicityInMinutes,
				SaleTimeControlSpan = saleTimeControlSpan,
				IsCheckExciseStampActivityInUtm = config.IsCheckExciseStampActivityInUtm,
				IsCheckExciseStampActivityInFront = config.IsCheckExciseStampActivityInFront,
				IsShowProductsWithoutDishes = config.IsShowProductsWithoutDishes,
				IsAutoSyncNomenclature = config.IsAutoSyncNomenclature,
				IsUseVolumeNotifications = config.IsUseVolumeNotifications
			};
		}

		/// <summary>
		/// Reads the common-mark fields (InnCommonMark, CertificateCommonMark), never the
		/// draught-beer ones, even when IsUseBeerSettingsInCommonMark is set; that flag is only
		/// passed through.
		/// </summary>
		public static ICommonMarkSettingsViewModel ToCommonMarkViewModel(this Config config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			string certificate;
			try
			{
				// Same certificate text as the draught-beer section, but built from the
				// common-mark certificate, so the two sections can show different certificates.
				Certificate certificateByNameAndExpiration = Signer.CreateCertificateByNameAndExpiration(config.CertificateCommonMark);
				certificate = string.Join("\n", new string[]
				{
					certificateByNameAndExpiration.Name,
					certificateByNameAndExpiration.FullNameOwner,
					$"{UIResources.ValidOn} {certificateByNameAndExpiration.ExpirationDate:dd.MM.yyy}"
				}.Where((string s) => !string.IsNullOrWhiteSpace(s)));
			}
			catch
			{
				certificate = UIResources.CertificateNotConfiguredOrNotFound;
			}
			// IsUseCateringMark is filled from IsUseCommonMark; the names differ between the two
			// models.
			return new CommonMarkSettingsViewModel
			{
				IsUseCateringMark = config.IsUseCommonMark,
				IsUseBeerSettingsInCommonMark = config.IsUseBeerSettingsInCommonMark,
				Inn = config.InnCommonMark,
				Certificate = certificate,
				IsUseDirectOsuDocumentSubmission = config.IsUseDirectOsuDocumentSubmission
			};
		}

		public static ConfigViewModel ToConfigViewModel(this Config config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			// Arguments are positional and many share a type, so their order must match the
			// ConfigViewModel constructor exactly. Swapping two bool arguments still compiles but
			// silently moves one setting into another.
			return new ConfigViewModel(config.Inn, config.Kpp, config.FiasId, config.FsrarId, config.UtmAddress, config.CertificateName, config.CertificateExpiration, config.StorageDaysLimit, config.StorageDaysLimitStrongAlcoholData, config.ChestnyZnakAddressV3, config.ChestnyZnakAddressV4, config.PeriodMinutesChestnyZnakDataExchange, config.UseVersionWithLoadTTK, config.IsDiscountUseForRounding, config.DiscountForRoundingId, config.IsUseDraughtBeer, config.IsUseStrongAlcohol, config.IsUsePackedBeer, config.IsUseCommonMark, config.IsCocktailsByTechCard, config.IsNeedStrongAlcoholSaleByTimeControl, config.SaleTimeNotificationInMinutes, config.SaleTimeNotificationPeriodicityInMinutes, config.IsUseDirectOsuDocumentSubmission, config.IsAutoSyncNomenclature, config.PeriodMinutesSyncNomenclature, config.WaitBeforeSyncNomenclatureMinutes, config.IsUseBeerSettingsInCommonMark, config.InnCommonMark, config.CertificateNameCommonMark, config.CertificateCommonMarkExpiration, config.IsUseKegExpirationToChestnyZnak, config.IsShowProductsWithoutDishes, config.IsCheckExciseStampActivityInUtm, config.IsCheckExciseStampActivityInFront, config.NoNeedCheckExciseStampIsActiveInFrontAfterDays, config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak, config.AllowedTimeWeekSalesStrongAlcohol, config.IsSendKegBeerEgaisWriteOffActs, config.TimeoutMinutesSendKegBeerEgaisWriteOffActsSync, config.IsSendPackedBeerEgaisWriteOffActs, config.Terminals, config.IsAllTerminalsSelected, config.IsUseVolumeNotifications, config.VolumeNotificationPeriodicityInMinutes);
		}

		public static Config ToConfig(this ConfigViewModel config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			// The reverse of ToConfigViewModel, field for field. Any Config property not listed
			// here keeps whatever value a new Config starts with, so saving through this path
			// would reset it.
			return new Config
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
