/*
 * Writes off the millilitres of an alcohol ingredient used by cocktails when a cheque or a
 * correction cheque is paid, and finds the millilitres an order no longer needs. Both sale
 * handlers follow the same path. They work out the volume still owed after the order's existing
 * OrderSaleData, refresh excise stamps for the affected products and run the shared sale retry
 * loop. They then keep only unreturned products, save them as payment sale data, block the sold
 * litres on open bottles and report their status to the server. GetSaleDataNotNeededByOrder serves
 * cocktails and pure portions, selected by a flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
	/// <summary>
    /// Обработчик задач чеков на крепкий алкоголь
    /// </summary>
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {

        #region Обработка продажи коктейлей при оплате (списание мл спиртосодержащего ингредиента)

        /// <summary>
        /// Обработка продажи коктейлей в чеке (списание мл спиртосодержащего ингредиента)
        /// </summary>
        /// <param name="chequeTask"> Чек </param>
        /// <param name="device"> Текущая касса (нужна для формирования и сохранения данных о продаже)</param>
        /// <param name="viewManager"> Менеджер UI </param>
        private void ProcessSaleCocktails(ChequeTask chequeTask, ICashRegisterInfo device, IViewManager viewManager)
		{
			deps.Log.Value.Info("Started ProcessSaleCocktails");
			// A missing order ends processing silently after the start log line; nothing is
			// written off.
			var order = deps.PluginOperations.Value.TryGetOrderById(chequeTask.OrderId);
            if (order == null)
                return;
            // The cheque time is read once so the saved sale data, the blocked volumes and the
            // server status all carry the same timestamp.
            var chequeDateTime = GetChequeDateTime(chequeTask);
            // Yields (productId, menuItemId, volume, amount) entries still owed by the order; an
            // empty list means no enabled cocktail is sold or everything was already written off.
            var cocktailVolumes = GetCocktailVolumesToWriteOff(order, chequeTask.Sales);
            if (!cocktailVolumes.Any())
            {
                deps.Log.Value.Info("No cocktail volumes to write off in order.");
                return;
            }

            // Each product is refreshed once, and before the retry loop, so the loop works on
            // excise stamps updated for exactly the products being sold.
            var productIds = cocktailVolumes.Select(x => x.productId).Distinct().ToArray();
            deps.StrongAlcoholDataOperations.Value.ActualizeIsActiveInFrontExciseStamps(productIds);

            // An empty result means nothing was sold, so nothing is saved, blocked or reported.
            var soldSaleVolumes = ProcessSaleWithRetryLoop(cocktailVolumes, order, null, viewManager, true);
            if (!soldSaleVolumes.Any())
                return;

            // Even when this filter leaves nothing to save, the blocking and reporting below still
            // run, just with empty lists.
            soldSaleVolumes = GetUnReturnedCocktailProducts(soldSaleVolumes, order.Id, device.Id, chequeDateTime, false);
            if (soldSaleVolumes.Any())
                SetOrderSaleDataPayment(soldSaleVolumes, order.Id, chequeDateTime, true, device.Id, false);

            // Sold volume is in millilitres and is turned into litres per excise stamp, a null
            // volume counting as zero; 50 ml becomes 0.05.
            var cocktailsVolumes = soldSaleVolumes.Select(x => (excisestamp: x.ExciseStamp, volumeLiters: (decimal)(x.Volume ?? 0) / 1000)).ToList();
            // Only open-for-bottling products whose excise stamp was actually sold get reported,
            // and they are read before their volumes are blocked.
            var enabledCocktailsVolumes = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts().Where(x => cocktailsVolumes.Any(y => y.excisestamp == x.ExciseStamp)).ToList();

            deps.OpenForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(cocktailsVolumes, chequeDateTime);

            deps.StrongAlcoholOperations.Value.SendExciseStatusDataToServer(enabledCocktailsVolumes, chequeDateTime, ExciseStatus.SentToPos);
			deps.Log.Value.Info("Cocktail volumes successfully written off in BeforeDoCheque.");
        }

        /// <summary>
        /// Обработка продажи коктейлей в чеке-коррекции (списание мл спиртосодержащего ингредиента)
        /// </summary>
        /// <param name="correctionTask"> Задача-коррекция чека </param>
        /// <param name="device"> Текущая касса (нужна для формирования и сохранения данных о продаже)</param>
        /// <param name="viewManager"> Менеджер UI</param>
        /// <param name="order"> Заказ, к которому относится коррекция </param>
        private void ProcessSaleCocktailsForCorrection(ChequeTask correctionTask, ICashRegisterInfo device, IViewManager viewManager, IOrder order)
		{
			// Same steps as ProcessSaleCocktails, except the order is supplied by the caller and
			// is not checked for null here.
			deps.Log.Value.Info("Started ProcessSaleCocktailsForCorrection");
			var chequeDateTime = GetChequeDateTime(correctionTask);
            var cocktailVolumes = GetCocktailVolumesToWriteOff(order, correctionTask.Sales);
            if (!cocktailVolumes.Any())
            {
                deps.Log.Value.Info("No cocktail volumes to write off in correction order.");
                return;
            }
            var productIds = cocktailVolumes.Select(x => x.productId).Distinct().ToArray();
            deps.StrongAlcoholDataOperations.Value.ActualizeIsActiveInFrontExciseStamps(productIds);

            var soldSaleVolumes = ProcessSaleWithRetryLoop(cocktailVolumes, order, null, viewManager, true);
            if (!soldSaleVolumes.Any())
                return;

            soldSaleVolumes = GetUnReturnedCocktailProducts(soldSaleVolumes, order.Id, device.Id, chequeDateTime, false);
            if (soldSaleVolumes.Any())
                SetOrderSaleDataPayment(soldSaleVolumes, order.Id, chequeDateTime, true, device.Id, false);

            var cocktailsVolumes = soldSaleVolumes.Select(x => (excisestamp: x.ExciseStamp, volumeLiters: (decimal)(x.Volume ?? 0) / 1000)).ToList();
            var enabledCocktailsVolumes = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
	            .Where(x => cocktailsVolumes.Any(y => y.excisestamp == x.ExciseStamp)).ToList();

            deps.OpenForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(cocktailsVolumes, chequeDateTime);

            deps.StrongAlcoholOperations.Value.SendExciseStatusDataToServer(enabledCocktailsVolumes, chequeDateTime, ExciseStatus.SentToPos);
			deps.Log.Value.Info("Cocktail volumes successfully written off in BeforeDoFfd11CorrectionOnPaymentOrderAction.");
        }

		private static DateTime GetChequeDateTime(ChequeTask chequeTask)
		{
			// An unset operation time equals default(DateTime), so the local current time is used
			// instead.
			return chequeTask.OperationTime != default ? chequeTask.OperationTime : DateTime.Now;
		}

		/// <summary>
        /// Возвращает объёмы коктейлей заказа, которые еще нужно списать при продаже чека
        /// (уже не списанные ранее в OrderSaleData)
        /// </summary>
        /// <param name="order">Заказ-источник блюд чека</param>
        /// <param name="sales">Продажи блюд в чеке</param>
        internal List<(Guid productId, Guid menuItemId, int volume, decimal amount)> GetCocktailVolumesToWriteOff(IOrder order, IReadOnlyList<ChequeSale> sales)
        {
            // Only nomenclature rows with IsUse set take part in working out required volumes.
            var rows = deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos()
	            .Where(x => x.IsUse).ToList();

            var requiredVolumes = BuildRequiredSaleVolumes(order, rows, sales, false);
            if (!requiredVolumes.Any())
                return requiredVolumes;

            // With no earlier sale data for the order, the whole required volume is still owed and
            // is returned unchanged.
            var orderSaleData = GetCocktailSaleData(order);
            if (!orderSaleData.Any())
                return requiredVolumes;

            // Subtracts what OrderSaleData already holds from each required entry, leaving only
            // the rest; the log below lists those entries or says nothing remains.
            var notWrittenOffVolumes = GetNotWrittenOffSaleVolumes(requiredVolumes, orderSaleData, true);
            deps.Log.Value.Info($"Cocktails of order {order.Number} are already partly written off ({orderSaleData.Count} entries in OrderSaleData); "
                                + (notWrittenOffVolumes.Any() ? "writing off only the rest: " + string.Join(", ", notWrittenOffVolumes.Select(x => $"{x.OrderItemId}/{x.MenuItemId}: {x.RequiredMl} ml")) : "nothing more to write off."));
            return notWrittenOffVolumes;
        }

        /// <summary>
        /// Возвращает мл в наличие для коктейлей заказа и связанных с ним блюд,
        /// оставшихся в OrderSaleData, которые больше не списываются заказом
        /// (позиция удалена, блюдо отменено или объём отредактирован)
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="chequeDateTime">Дата чека</param>
        internal void ReturnCocktailVolumesNotInOrder(IOrder order, DateTime chequeDateTime)
        {
            // Nothing has been written off for this order yet, so there is nothing to give back.
            var orderSaleData = GetCocktailSaleData(order);
            if (!orderSaleData.Any())
                return;

            var enabledRows = deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos()
	            .Where(x => x.IsUse).ToList();

            // Only the surplus chosen per product/dish pair is returned, not every sale data
            // record.
            var saleDataToReturn = GetSaleDataNotNeededByOrder(order, orderSaleData, enabledRows, true);
            if (saleDataToReturn.Any())
                ApplyCocktailReturn(saleDataToReturn, chequeDateTime);
        }

        /// <summary>
        /// Возвращает записи OrderSaleData заказа, списанные мл в наличие которых заказом больше не нужны
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="saleData">Записи OrderSaleData заказа и связанных блюд</param>
        /// <param name="enabledRows">
        /// Включенные настройки номенклатуры объёмов коктейлей и спиртосодержащих ингредиентов
        /// </param>
        /// <param name="isCocktails">true для коктейлей, false для чистых порций</param>
        internal List<(IOrderSaleDataEntityItem SaleData, int Volume)> GetSaleDataNotNeededByOrder(IOrder order,
            IEnumerable<IOrderSaleDataEntityItem> saleData,
            IList<IMenuItemProductInfoEntityItem> enabledRows,
            bool isCocktails)
        {
            var modeTitle = isCocktails ? "Cocktails" : "Pure portions";
            // Required ml per (product, menu item) pair, counting items that are not deleted or
            // were deleted with write-off. ToDictionary throws if GetRequiredMl yields the same
            // pair twice.
            var requiredVolumes = StrongAlcoholOrderVolumeCalculator
                .GetRequiredMl(order.Items.OfType<IOrderProductItem>().Where(x => !x.Deleted || OrderValidation.IsDeletedWithWriteOff(x)).ToList(),
                    enabledRows, true)
                .ToDictionary(x => (x.productId, x.menuItemId), x => x.requiredMl);

            // Pairs missing from this set have their whole written-off volume returned below.
            var enabledPairs = enabledRows.Select(x => (x.RawProductId, x.MenuItemId)).ToHashSet();

            var result = new List<(IOrderSaleDataEntityItem, int)>();
            // Records with no written-off volume in the selected mode are skipped, then the rest
            // are summed per product/dish pair.
            foreach (var dishGroup in saleData.Where(x => GetWrittenOffVolume(x, isCocktails) > 0)
                .GroupBy(x => (x.ProductId, x.MenuItemId)))
            {
                var (productId, menuItemId) = dishGroup.Key;
                var writtenOffVolume = dishGroup.Sum(x => GetWrittenOffVolume(x, isCocktails));

                // Volume written off without a dish cannot be matched to an order item, so it is
                // left as it is.
                if (menuItemId == Guid.Empty)
                {
                    deps.Log.Value.Info(
                        $"{modeTitle} of order {order.Number}: {writtenOffVolume} ml of product {productId} written off without dish — kept as is.");
                    continue;
                }

                int toReturn;
                if (enabledPairs.Contains((productId, menuItemId)))
                {
                    // A pair the order no longer requires gives zero, so all of its volume is
                    // returned; for example 120 ml written off against 80 ml needed returns 40 ml.
                    requiredVolumes.TryGetValue((productId, menuItemId), out var requiredVolume);
                    toReturn = writtenOffVolume - requiredVolume;
                    if (toReturn <= 0)
                        continue;

                    deps.Log.Value.Info(
                        $"{modeTitle} of order {order.Number}: {productId}/{menuItemId} written off {writtenOffVolume} ml, order needs {requiredVolume} ml — returning {toReturn} ml.");
                }
                else
                {
                    //Продукт/блюдо отсутствует или выключено в номенклатуре объёмов — ранее списанные мл в наличие возвращаются целиком
                    toReturn = writtenOffVolume;
                    deps.Log.Value.Info(
                        $"{modeTitle} of order {order.Number}: {productId}/{menuItemId} is disabled (or absent) in the nomenclature — " +
                        $"returning all {toReturn} ml written off by OrderSaleData.");
                }

                // Descending order on a bool puts records already sent to the server first for
                // cocktails; pure portions take the newest cheque first.
                var records = isCocktails
                    ? dishGroup.OrderByDescending(x => x.IsSentToServer)
                    : dishGroup.OrderByDescending(x => x.ChequeDate);
                foreach (var saleDataItem in records)
                {
                    if (toReturn <= 0)
                        break;

                    // Each record gives up at most its own volume; with 40 ml to return and
                    // records of 30 and 50 ml, the first gives 30 and the second 10, and the loop
                    // then stops.
                    var volume = Math.Min(GetWrittenOffVolume(saleDataItem, isCocktails), toReturn);
                    toReturn -= volume;
                    result.Add((saleDataItem, volume));
                }
            }

            return result;
        }

        /// <summary>
        /// Cocktails are measured by CocktailsVolume, pure portions by ClosedVolume.
        /// </summary>
        private static int GetWrittenOffVolume(IOrderSaleDataEntityItem saleData, bool isCocktails) =>
            isCocktails ? saleData.CocktailsVolume : saleData.ClosedVolume;

        #endregion
    }
}
