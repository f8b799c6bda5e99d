/*
 * Extension methods on Config that check the settings strong-alcohol sales need, decide whether a
 * moment falls in its weekday's allowed sale window, build the message shown when it does not, and
 * read numeric settings through Config's range helpers. The window check and the message both take
 * an optional time that falls back to the local clock. Both look up the window for that time's
 * weekday, so passing the same value to both keeps the message in line with the check. Each
 * numeric getter pairs one stored setting with its own minimum, maximum and default constants.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using static Brarovo.Front.Api.AlcoholMarkingPlugin.Localization.UIResources;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions
{
    public static class ConfigExtensions
    {
        /// <summary>
        /// Получить сообщения об ошибках сохранения настроек для продажи крепкого алкоголя
        /// </summary>
        public static ICollection<string> GetStrongAlcoholConfigErrors(this Config config)
        {
            // An empty list means both settings are present. Both errors can be reported at once.
            var errors = new List<string>();

            // Whitespace counts as missing, so an id of " " still adds an error.
            if (string.IsNullOrWhiteSpace(config.FsrarId))
            {
                errors.Add(FSRARIdNotConfigured);
            }

            // The FSRAR id error, when present, always comes before the UTM address error in the
            // list.
            if (string.IsNullOrWhiteSpace(config.UtmAddress))
            {
                errors.Add(UtmAddressNotConfigured);
            }

            // A caller can treat Count == 0 as "ready to sell strong alcohol".
            return errors;
        }

        /// <summary>
        /// Проверить соответствует ли время разрешенной продаже крепкого алкоголя
        /// </summary>
        public static bool IsStrongAlcoholSaleInterval(this Config config, DateTime? now = null)
        {
            // When no time is given, the current local time is used.
            now = now ?? DateTime.Now;

            // The day is taken from the given time, not from today. Example: with a Saturday
            // window of 10:00 to 23:00, a Saturday 09:30 value returns false whatever day the call
            // runs on.
            var allowedTimeSpanWeekSalesStrongAlcohol = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

            // Start is inclusive and End is exclusive. With 10:00 to 23:00, 22:59 is allowed and
            // 23:00 is not. A window whose Start is not before its End never matches.
            return now.Value.TimeOfDay >= allowedTimeSpanWeekSalesStrongAlcohol[now.Value.DayOfWeek].Start &&
                   now.Value.TimeOfDay < allowedTimeSpanWeekSalesStrongAlcohol[now.Value.DayOfWeek].End;
        }

        /// <summary>
        /// Builds the text shown when the check above fails, filling StrongAlcoholSaleBanned with
        /// the start and end of that day's window.
        /// </summary>
        public static string GetStrongAlcoholSaleBannedByTimeMessage(this Config config, DateTime? now = null)
        {
            // Pass the same time given to IsStrongAlcoholSaleInterval, or the message may show
            // another day's window.
            now = now ?? DateTime.Now;

            // The escaped colon is required in a TimeSpan custom format. "hh" is the hours part
            // only, so 10:00:00 prints as "10:00" while a one-day TimeSpan prints as "00:00".
            var allowedTimeSpanWeekSalesStrongAlcohol = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

            // Shows the window for the weekday of the given time, in the hh:mm form.
            return string.Format(StrongAlcoholSaleBanned,
                string.Format("{0:hh\\:mm}", allowedTimeSpanWeekSalesStrongAlcohol[now.Value.DayOfWeek].Start),
                string.Format("{0:hh\\:mm}", allowedTimeSpanWeekSalesStrongAlcohol[now.Value.DayOfWeek].End));
        }
            /// <summary>
        /// The getters below read a setting through the same rule Normalize applies, so a value
        /// out of its range never reaches the caller.
        /// </summary>
        public static int GetStorageDaysLimit(this Config config) =>
            Config.ToAllowedStorageDays(config.StorageDaysLimit, Config.MinStorageDaysLimit, Config.MaxStorageDaysLimit, Config.DefaultStorageDaysLimit);

        /// <summary>
        /// The two storage-day getters go through ToAllowedStorageDays. All the others go through
        /// ToAllowedOrDefault.
        /// </summary>
        public static int GetStorageDaysLimitStrongAlcoholData(this Config config) =>
            Config.ToAllowedStorageDays(config.StorageDaysLimitStrongAlcoholData, Config.MinStorageDaysLimitStrongAlcoholData, Config.MaxStorageDaysLimitStrongAlcoholData, Config.DefaultStorageDaysLimitStrongAlcoholData);

        /// <summary>
        /// Each getter passes its own Min, Max and Default constants. Copying a line without
        /// renaming all four would bound one setting by another's range.
        /// </summary>
        public static int GetPeriodMinutesChestnyZnakDataExchange(this Config config) =>
            Config.ToAllowedOrDefault(config.PeriodMinutesChestnyZnakDataExchange, Config.MinPeriodMinutesChestnyZnakDataExchange, Config.MaxPeriodMinutesChestnyZnakDataExchange, Config.DefaultPeriodMinutesChestnyZnakDataExchange);

        public static int GetSaleTimeNotificationInMinutes(this Config config) =>
            Config.ToAllowedOrDefault(config.SaleTimeNotificationInMinutes, Config.MinSaleTimeNotificationInMinutes, Config.MaxSaleTimeNotificationInMinutes, Config.DefaultSaleTimeNotificationInMinutes);

        public static int GetSaleTimeNotificationPeriodicityInMinutes(this Config config) =>
            Config.ToAllowedOrDefault(config.SaleTimeNotificationPeriodicityInMinutes, Config.MinSaleTimeNotificationPeriodicityInMinutes, Config.MaxSaleTimeNotificationPeriodicityInMinutes, Config.DefaultSaleTimeNotificationPeriodicityInMinutes);

        public static int GetPeriodMinutesSyncNomenclature(this Config config) =>
            Config.ToAllowedOrDefault(config.PeriodMinutesSyncNomenclature, Config.MinPeriodMinutesSyncNomenclature, Config.MaxPeriodMinutesSyncNomenclature, Config.DefaultPeriodMinutesSyncNomenclature);

        public static int GetWaitBeforeSyncNomenclatureMinutes(this Config config) =>
            Config.ToAllowedOrDefault(config.WaitBeforeSyncNomenclatureMinutes, Config.MinWaitBeforeSyncNomenclatureMinutes, Config.MaxWaitBeforeSyncNomenclatureMinutes, Config.DefaultWaitBeforeSyncNomenclatureMinutes);

        public static int GetNoNeedCheckExciseStampIsActiveInFrontAfterDays(this Config config) =>
            Config.ToAllowedOrDefault(config.NoNeedCheckExciseStampIsActiveInFrontAfterDays, Config.MinNoNeedCheckExciseStampIsActiveInFrontAfterDays, Config.MaxNoNeedCheckExciseStampIsActiveInFrontAfterDays, Config.DefaultNoNeedCheckExciseStampIsActiveInFrontAfterDays);

        public static int GetTimeoutMinutesSendKegBeerEgaisWriteOffActsSync(this Config config) =>
            Config.ToAllowedOrDefault(config.TimeoutMinutesSendKegBeerEgaisWriteOffActsSync, Config.MinTimeoutMinutesSendKegBeerEgaisWriteOffActsSync, Config.MaxTimeoutMinutesSendKegBeerEgaisWriteOffActsSync, Config.DefaultTimeoutMinutesSendKegBeerEgaisWriteOffActsSync);

        public static int GetVolumeNotificationPeriodicityInMinutes(this Config config) =>
            Config.ToAllowedOrDefault(config.VolumeNotificationPeriodicityInMinutes, Config.MinVolumeNotificationPeriodicityInMinutes, Config.MaxVolumeNotificationPeriodicityInMinutes, Config.DefaultVolumeNotificationPeriodicityInMinutes);

        public static int GetCocktailsToServerBatchSize(this Config config) =>
            Config.ToAllowedOrDefault(config.CocktailsToServerBatchSize, Config.MinCocktailsToServerBatchSize, Config.MaxCocktailsToServerBatchSize, Config.DefaultCocktailsToServerBatchSize);

        /// <summary>
        /// This getter reads CocktailsToServerSendTimeoutInSec, so its value is in seconds, unlike
        /// the minute-based getters above.
        /// </summary>
        public static int GetCocktailsToServerBatchTimeout(this Config config) =>
            Config.ToAllowedOrDefault(config.CocktailsToServerSendTimeoutInSec, Config.MinCocktailsToServerSendTimeoutInSec, Config.MaxCocktailsToServerSendTimeoutInSec, Config.DefaultCocktailsToServerSendTimeoutInSec);
    }
}
