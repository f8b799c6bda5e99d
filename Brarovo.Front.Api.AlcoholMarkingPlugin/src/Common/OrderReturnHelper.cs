using System;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    /// <summary>
    /// Класс для получения проданного объема для возвратов
    /// </summary>
    internal static class OrderReturnHelper
    {
        /// <summary>
        /// Выбирает из orderSaleData список SaleData для возврата нужного объема данного продукта
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="returnVolume"></param>
        /// <param name="orderSaleData"></param>
        /// <param name="returnOrderSaleData"></param>
        /// <param name="isCocktails"></param>
        /// <param name="menuItemId"></param>
        internal static void SetReturnOrderSaleData(Guid productId, int returnVolume, IEnumerable<IOrderSaleDataEntityItem> orderSaleData, ref List<IOrderSaleDataEntityItem> returnOrderSaleData, bool isCocktails, Guid? menuItemId = null)
        {
            // Получаем список SaleData, которые еще не попали в список на возврат
            var exceptReturnSaleData = orderSaleData.Except(returnOrderSaleData);

            // Items already in returnOrderSaleData are skipped, so repeated calls for several
            // products do not pick the same sale twice. If the sales run out first, the remaining
            // volume stays unmatched without any signal.
            foreach (var saleData in exceptReturnSaleData)
            {
                // Прерываемся, если весь объем для возврата уже подобран
                if (returnVolume <= 0) return;
                // Продолжаем, если еще не дошли до нужного productId
                if (saleData.ProductId != productId) continue;

                if (menuItemId.HasValue)
                {
                    // продолжаем, если меню айтем еще не дошли
                    if (saleData.MenuItemId != menuItemId && saleData.MenuItemId != Guid.Empty) continue;
                }

                //подбор налива
                var returnVolumeTemp = returnVolume;
                // For example, returning 30 from sales of 20 and 25 takes the first whole, leaving
                // 10. The second is then trimmed to 10 and taken, and the loop ends.
                returnVolume -= (isCocktails ? saleData.CocktailsVolume : saleData.ClosedVolume);

                //Продаем полностью или Переплевываем через 1 продажу
                if (returnVolume >= 0) { returnOrderSaleData.Add(saleData); }
                else
                {
                    // Trimming changes the volume on the sale item itself, which is also an item
                    // of orderSaleData.
                    if (isCocktails) { saleData.CocktailsVolume = returnVolumeTemp; }
                    else { saleData.ClosedVolume = returnVolumeTemp; }

                    returnOrderSaleData.Add(saleData);
                    return;
                }
            }
        }
    }
}
