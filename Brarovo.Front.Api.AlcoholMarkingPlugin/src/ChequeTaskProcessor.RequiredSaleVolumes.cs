/*
 * Splits the cheque sale sums of strong alcohol and cocktail dishes across order lines in
 * proportion to each line's required millilitres, rejects any line whose share is zero or less,
 * and rescales shares to the volume not yet written off. BuildRequiredSaleVolumes produces the
 * (order item, menu item, ml, sale part) tuples that both other methods take as input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Devices;


namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        #region Methods

        /// <summary>
        /// Returns quietly when every entry has a positive SalePart, including for an empty list.
        /// Otherwise it throws OperationCanceledException with a localized message naming the
        /// offending dishes.
        /// </summary>
        internal void EnsureNonZeroSaleSums(
            List<(Guid OrderItemId, Guid MenuItemId, int RequiredMl, decimal SalePart)> requiredVolumes,
            Brarovo.Front.Api.Data.Orders.IOrder order,
            IList<IMenuItemProductInfoEntityItem> menuItemProducts)
        {
            var zeroMenuItemIds = requiredVolumes
                .Where(x => x.SalePart <= 0m)
                .Select(x => x.MenuItemId)
                .Distinct()
                .ToList();

            if (!zeroMenuItemIds.Any())
            {
                return;
            }

            // Each name comes from the first non-deleted order product with that menu item id,
            // then from the matching menu item product's raw name, then from the Guid text.
            var dishNames = zeroMenuItemIds
                .Select(menuItemId =>
                        order.Items.OfType<Brarovo.Front.Api.Data.Orders.IOrderProductItem>()
                             .FirstOrDefault(x => !x.Deleted && x.Product?.Id == menuItemId)?.Product?.Name ??
                        menuItemProducts.FirstOrDefault(x => x.MenuItemId == menuItemId)?.RawProductName ??
                        menuItemId.ToString())
                .Distinct()
                .ToList();

            // The log lists menu item ids, while the exception message shown to the user lists the
            // resolved names.
            this.deps.Log.Value.Warn($"Zero cheque sum for strong alcohol dishes: {string.Join(", ", zeroMenuItemIds)}. Sending to UTM cancelled.");
            throw new OperationCanceledException(string.Format(Localization.UIResources.StrongAlcoholZeroSaleSumError, string.Join(", ", dishNames)));
        }

        internal List<(Guid OrderItemId, Guid MenuItemId, int RequiredMl, decimal SalePart)> BuildRequiredSaleVolumes(
            Brarovo.Front.Api.Data.Orders.IOrder order,
            IList<IMenuItemProductInfoEntityItem> menuItemProducts,
            IReadOnlyList<ChequeSale> chequeTaskSales,
            bool ignoreIsUse = false)
        {
            var result = new List<(Guid, Guid, int, decimal)>();

            // Sale sums are grouped by ProductId and matched against menu item ids below. A null
            // per-item sum is treated as zero when it is read.
            var chequeSalesByMenuItem = chequeTaskSales
                .Where(x => x.TransferType.IsAllowedChequeTransferType())
                .GroupBy(x => x.ProductId)
                .ToDictionary(x => x.Key, x => x.Sum(y => y.Sum));

            // When there are sales but none of an allowed transfer type, the list comes back
            // empty, so EnsureNonZeroSaleSums has nothing to reject.
            if (chequeTaskSales.Any() && !chequeSalesByMenuItem.Any())
            {
                this.deps.Log.Value.Info("No cheque sales with non prepaid types found! (BuildRequiredSaleVolumes)");
                return result;
            }

            // With ignoreIsUse set, products whose IsUse is false are included as well.
            var strongMenuItems = menuItemProducts
                .Where(m => (m.AlcoholProductType == AlcoholProductType.StrongAlcohol || m.AlcoholProductType == AlcoholProductType.Cocktail) &&
                            (ignoreIsUse || m.IsUse))
                .ToList();

            var requiredResult = StrongAlcoholOrderVolumeCalculator.GetRequiredMl(
                order.Items.OfType<Brarovo.Front.Api.Data.Orders.IOrderProductItem>(),
                strongMenuItems,
                includeDeleted: false);

            // The total millilitres per menu item across all its order lines is the denominator
            // for the proportional split.
            var stockMlByMenuItem = requiredResult
                .GroupBy(x => x.menuItemId)
                .ToDictionary(g => g.Key, g => g.Sum(x => x.requiredMl));

            foreach (var (orderItemId, menuItemId, requiredMl) in requiredResult)
            {
                var saleSum = chequeSalesByMenuItem.TryGetValue(menuItemId, out var s) ? s ?? 0m : 0m;
                var totalStockMl = stockMlByMenuItem.TryGetValue(menuItemId, out var m) ? m : 0;
                // For example, a sale sum of 300 over lines of 50 ml and 100 ml gives a total of
                // 150 ml and parts of 100 and 200. A zero total yields a part of 0.
                var salePart = totalStockMl > 0
                    ? saleSum * requiredMl / totalStockMl
                    : 0m;
                result.Add((orderItemId, menuItemId, requiredMl, salePart));
            }

            return result;
        }

        internal static List<(Guid OrderItemId, Guid MenuItemId, int RequiredMl, decimal SalePart)> GetNotWrittenOffSaleVolumes(
            IEnumerable<(Guid OrderItemId, Guid MenuItemId, int RequiredMl, decimal SalePart)> requiredVolumes,
            IEnumerable<IOrderSaleDataEntityItem> writtenOffSaleData,
            bool isCocktails = false)
        {
            var requiredList = requiredVolumes.ToList();
            var writtenOff = StrongAlcoholOrderVolumeCalculator.GetWrittenOffMl(writtenOffSaleData, isCocktails);
            var notWrittenOff = StrongAlcoholOrderVolumeCalculator.SubtractWrittenOff(
                requiredList.Select(x => (x.OrderItemId, x.MenuItemId, x.RequiredMl)),
                writtenOff);

            var result = new List<(Guid, Guid, int, decimal)>();
            for (var i = 0; i < requiredList.Count; i++)
            {
                var (originalOrderItemId, originalMenuItemId, originalRequiredMl, originalSalePart) = requiredList[i];
                // Assumes SubtractWrittenOff returns one entry per input, in the same order as
                // requiredList.
                var notWrittenOffRequiredMl = notWrittenOff[i].ml;

                // Lines that are fully written off are dropped from the result.
                if (notWrittenOffRequiredMl > 0)
                {
                    // The sale part is scaled by the remaining share of the volume, so a part of
                    // 200 for 100 ml with 40 ml left becomes 80.
                    result.Add((
                        originalOrderItemId,
                        originalMenuItemId,
                        notWrittenOffRequiredMl,
                        originalRequiredMl > 0 ? originalSalePart * notWrittenOffRequiredMl / originalRequiredMl : 0m));
                }
            }

            return result;
        }

        #endregion
    }
}
