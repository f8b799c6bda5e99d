using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions
{
    /// <summary>
    /// Вспомогательные методы для работы объекта "Открыто для розлива".
    /// </summary>
    public static class OpenForBottlingExtensions
    {
        /// <summary>
        /// Определяет остается ли на конретной бутылке незакрытый объем.
        /// </summary>
        public static bool ContainsAvailableVolume(this IOpenForBottlingEntityItem entityItem)
        {
            return entityItem.GetAvailableVolume() > 0;
        }

        /// <summary>
        /// Рассчитывает доступный объем открытой бутылки.
        /// </summary>
        public static decimal GetAvailableVolume(this IOpenForBottlingEntityItem entityItem)
        {
            // Missing values count as zero. The result is what remains after cocktail and
            // closed-order volumes. It can go negative, and ContainsAvailableVolume treats that as
            // empty.
            return (entityItem.Volume ?? 0)
                   - (entityItem.CocktailsVolume ?? 0)
                   - (entityItem.VolumeInClosedOrder ?? 0);
        }

        /// <summary>
        /// Определяет возможность списания с бутылки в рамках срока годности.
        /// </summary>
        public static bool IsAvailableVolumeByOpeningDate(this IOpenForBottlingEntityItem entityItem, int checkAfterDays)
        {
            // A bottle with no opening date or no volume left is never available.
            if (entityItem.OpeningDate is null || !entityItem.ContainsAvailableVolume())
                return false;

            if (checkAfterDays > 0)
            {
                // The window runs from the last operation when there is one, otherwise from
                // opening. Example: with 3 days and a last operation at 10:00 on day 1, the bottle
                // is available until 10:00 on day 4, local time.
                if (entityItem.LastOperationDate != null)
                    return DateTime.Now < ((DateTime)entityItem.LastOperationDate).AddDays(checkAfterDays);
                return DateTime.Now < ((DateTime)entityItem.OpeningDate).AddDays(checkAfterDays);
            }

            // Zero or negative days turn off the date check.
            return true;
        }
    }
}
