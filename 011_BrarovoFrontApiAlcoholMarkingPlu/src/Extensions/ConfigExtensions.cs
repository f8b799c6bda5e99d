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

            if (string.IsNullOrWhiteSpace(config.FsrarId))
            {
                errors.Add(FSRARIdNotConfigured);
            }

            if (string.IsNullOrWhiteSpace(config.UtmAddress))
            {
                errors.Add(UtmAddressNotConfigured);
            }

            return errors;
        }

        /// <summary>
        /// Проверить соответствует ли время разрешенной продаже крепкого алкоголя
        /// </summary>
        public static bool IsStrongAlcoholSaleInterval(this Config config, DateTime? now = null)
        {
            // When no time is given, the current local time is used.
            now = now ?? DateTime.Now;

            var allowedTimeSpanWeekSalesStrongAlcohol = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

            // Start is inclusive and End is exclusive. With 10:00 to 23:00, 22:59 is allowed and
            // 23:00 is not. A window whose Start is not before its End never matches.
            return now.Value.TimeOfDay >= allowedTimeSpanWeekSalesStrongAlcohol[now.Value.DayOfWeek].Start &&
                   now.Value.TimeOfDay < allowedTimeSpanWeekSalesStrongAlcohol[now.Value.DayOfWeek].End;
        }

        public static string GetStrongAlcoholSaleBannedByTimeMessage(this Config config, DateTime? now = null)
        {
            now = now ?? DateTime.Now;

            var allowedTimeSpanWeekSalesStrongAlcohol = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

            // Shows the window for the weekday of the given time, in the hh:mm form.
            return string.Format(StrongAlcoholSaleBanned,
                string.Format("{0:hh\\:mm}", allowedTimeSpanWeekSalesStrongAlcohol[now.Value.DayOfWeek].Start),
                string.Format("{0:hh\\:mm}", allowedTimeSpanWeekSalesStrongAlcohol[now.Value.DayOfWeek].End));
        }
    }
}
