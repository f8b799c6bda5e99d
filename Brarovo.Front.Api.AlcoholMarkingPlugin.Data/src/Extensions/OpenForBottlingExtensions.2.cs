using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions
{
    public static class OpenForBottlingExtensions
    {
        /// <summary>
        /// Проверяет, содержит ли данная запись доступный объем алкоголя
        /// </summary>
       
        public static bool ContainsAvailableVolume(this IOpenForBottlingEntityItem entityItem)
        {
            // Zero or negative remainders count as empty.
            return entityItem.GetAvailableVolume() > 0;
        }

        /// <summary>
        /// Возвращает доступный объем через геттеры
        /// </summary>
        public static decimal GetAvailableVolume(this IOpenForBottlingEntityItem entityItem)
        {
            // Missing values count as zero, so a bottle with no Volume yields zero or less.
            var v = entityItem.Volume.GetValueOrDefault();
            var c = entityItem.CocktailsVolume.GetValueOrDefault();
            var o = entityItem.VolumeInClosedOrder.GetValueOrDefault();
            return v - c - o;
        }

        /// <summary>
        /// Проверяет дату актуальна ли дата, для использования данного напитка в обработке
        /// </summary>
        public static bool IsAvailableVolumeByOpeningDate(this IOpenForBottlingEntityItem entityItem, int checkAfterDays)
        {
            // No opening date, or no remaining volume, always yields false.
            if (entityItem.OpeningDate == null || !entityItem.ContainsAvailableVolume()) return false;

            // The last operation date takes precedence over the opening date when counting the
            // days.
            if (entityItem.LastOperationDate != null)
            {
                // Usable only strictly before the cutoff; at exactly checkAfterDays after the date
                // it is already false.
                return DateTime.Now < entityItem.LastOperationDate?.AddDays(checkAfterDays);
            }
            return DateTime.Now < entityItem.OpeningDate?.AddDays(checkAfterDays);
        }
    }
}
