/*
 * Hooks the plugin into cheque printing. Before a cheque goes to the register, it checks strong
 * alcohol. It then refuses the operation when the order lacks required draught beer, packed beer
 * or common mark external data, and rewrites the cheque sales with beer and mark data. After
 * printing, it rolls back cocktails on a fiscal error and passes the result on to common mark and
 * packed beer mark processing. Settings are read from the config service on every call, so
 * features switch on or off per call. Refusal is signalled by OperationCanceledException, which
 * BeforeDoChequeAction lets through, while it logs and swallows other failures of the strong
 * alcohol step and of each fill stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.OrderExternalDataJson.DraughtBeerVersionWithLoadTTK;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        /// <summary>
        /// Bundle of services; every member is reached through .Value where it is used, not at
        /// construction.
        /// </summary>
        private readonly IChequeTaskProcessorDependencies deps;

        public ChequeTaskProcessor(IChequeTaskProcessorDependencies deps)
        {
            this.deps = deps;
        }

        public bool IsPrimary => true;

        /// <summary>
        /// Order matters: strong alcohol first, then the three Ensure checks, then the sales
        /// rewrite. The checks run outside any try, so missing data cancels the whole cheque before
        /// any sales are changed. Returns null when no fill stage produced sales.
        /// </summary>
        public BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            try
            {
                if (deps.ConfigService.Value.GetConfig().IsUseStrongAlcohol)
                {
                    ProcessStrongAlcohol(chequeTask, device, viewManager);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from the strong alcohol step must reach the caller to stop the
                // cheque. Only other exceptions are turned into a user notification and a log
                // entry below.
                throw;
            }
            catch (Exception ex)
            {
                deps.PluginOperations.Value.AddErrorMessage(
                    UIResources.ErrorWhileFillingFRData,
                    UIResources.NotificationDraftAlcoholPluginName);
                deps.Log.Value.ErrorFormat("Error while BeforeDoChequeAction event DoesRefundContainStrongAlcohol: {0}",
                    ex.ExceptionMessages());
            }

            // The checks need the live order. When no order is found they are skipped and the
            // sales rewrite still runs; FillSales then returns null by itself.
            var order = deps.PluginOperations.Value.TryGetOrderById(chequeTask.OrderId);
            if (order != null)
            {
                EnsureDraughtBeerExternalDataFilled(order);
                EnsurePackedBeerExternalDataFilled(order);
                EnsureCommonMarkExternalDataFilled(order);
            }

            return ProcessDraughtBeerAndCommonMarkData(chequeTask);
        }

        /// <summary>
        /// Runs up to three fill stages in a fixed chain: draught beer, packed beer, common mark.
        /// Each enabled stage starts from clones of the nearest earlier non-null list, or of the
        /// cheque's own sales. A stage that throws is reset to null, and the next stage builds on
        /// the last good result. Example: draught beer fills, packed beer throws, common mark is
        /// on; common mark clones the draught beer list and its output is returned.
        /// </summary>
        internal BeforeDoChequeActionResult ProcessDraughtBeerAndCommonMarkData(ChequeTask chequeTask)
        {
            var config = deps.ConfigService.Value.GetConfig();

            List<ChequeSale> draughtBeerSales = null;
            if (config.IsUseDraughtBeer)
            {
                draughtBeerSales = chequeTask.Sales.Select(s => s.Clone()).ToList();
                try
                {
                    // The TTK setting picks which data format and matching routine fill draught
                    // beer lines. A null return here is treated by later stages like a skipped
                    // stage.
                    draughtBeerSales = config.UseVersionWithLoadTTK
                        ? FillSalesVersionWithLoadTTK(draughtBeerSales, chequeTask.OrderId, chequeTask.IsRefund)
                        : FillSales(draughtBeerSales, chequeTask.OrderId, chequeTask.IsRefund);
                }
                catch (Exception e)
                {
                    deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileFillingFRData,
                        UIResources.NotificationDraftAlcoholPluginName);
                    deps.Log.Value.ErrorFormat("Error while BeforeDoCheckAction event DraughtBeer: {0}",
                        e.ExceptionMessages());
                    // Dropping the stage result makes packed beer and common mark fall back to the
                    // cheque's original sales.
                    draughtBeerSales = null;
                }
            }

            List<ChequeSale> packedBeerSales = null;
            if (config.IsUsePackedBeer)
            {
                packedBeerSales = draughtBeerSales == null
                    ? chequeTask.Sales.Select(s => s.Clone()).ToList()
                    : draughtBeerSales.Select(s => s.Clone()).ToList();

                try
                {
                    packedBeerSales = FillSalesWithCommonMark(packedBeerSales, chequeTask.OrderId, "PackedBeerAlcoholMarkingPlugin", chequeTask.IsRefund);
                }
                catch (Exception e)
                {
                    deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileFillingFRData,
                        UIResources.NotificationDraftAlcoholPluginName);
                    deps.Log.Value.ErrorFormat("Error while BeforeDoChequeAction event PackedBeer: {0}",
                        e.ExceptionMessages());
                    packedBeerSales = null;
                }
            }

            List<ChequeSale> commonMarkSales = null;
            if (config.IsUseCommonMark)
            {
                // Takes packed beer output if present, else draught beer output, else the original
                // sales.
                commonMarkSales = (packedBeerSales ?? draughtBeerSales) == null
                    ? chequeTask.Sales.Select(s => s.Clone()).ToList()
                    : (packedBeerSales ?? draughtBeerSales).Select(s => s.Clone()).ToList();

                try
                {
                    commonMarkSales = FillSalesWithCommonMark(commonMarkSales, chequeTask.OrderId, "CommonMarkAlcoholMarkingPlugin", chequeTask.IsRefund);
                }
                catch (Exception e)
                {
                    deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorWhileFillingFRData,
                        UIResources.NotificationDraftAlcoholPluginName);
                    deps.Log.Value.ErrorFormat("Error while BeforeDoChequeAction event PackedBeer: {0}",
                        e.ExceptionMessages());
                    commonMarkSales = null;
                }
            }

            // Null tells the caller there is nothing to change. This happens when every stage is
            // off, has failed or has returned null.
            if (commonMarkSales == null && packedBeerSales == null && draughtBeerSales == null)
                return null;

            // The latest stage wins, since each later list was built from the earlier stage's
            // output.
            return new BeforeDoChequeActionResult { Sales = commonMarkSales ?? packedBeerSales ?? draughtBeerSales };
        }

        /// <summary>
        /// Only enforced for the TTK variant of draught beer.
        /// </summary>
        internal void EnsureDraughtBeerExternalDataFilled(IOrder order)
        {
            var config = deps.ConfigService.Value.GetConfig();
            if (!config.IsUseDraughtBeer || !config.UseVersionWithLoadTTK)
                return;

            // Materialised once, so the per-line Any below does not call the keg store again for
            // every order line.
            var products = deps.KegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos()
                .Where(i => i.IsDish()).ToList();

            var beerExternalData = order.ReadOrderExternalData<OrderBeerInfoJsonVersionWithLoadTTK>();
            var orderItems = order.Items
                .OfType<IOrderProductItem>()
                .Where(opi => !opi.Deleted && !opi.IsPrintTimeModifier && products.Any(pi => pi.MenuItemId == opi.Dish.Id));

            // Every live draught beer line (not deleted, not a print-time modifier, a keg menu item
            // loaded with its TTK) needs a draught beer external data entry for its product. An
            // order with no such lines passes.
            if (orderItems.Any(
                opi => !beerExternalData.Items.Any(i => i.ProductId == opi.Product.Id)))
            {
                deps.Log.Value.Error(UIResources.CannotFinishOperationBecauseOfDraughtBeer);
                deps.PluginOperations.Value.AddErrorMessage(UIResources.CannotFinishOperationBecauseOfDraughtBeer,
                    UIResources.NotificationDraftAlcoholPluginName);
                // Throwing cancellation makes BeforeDoChequeAction abort before the sales rewrite.
                throw new OperationCanceledException(UIResources.CannotFinishOperationBecauseOfDraughtBeer);
            }
        }

        /// <summary>
        /// Reads entries under the packed beer key, the same key the packed beer fill stage passes
        /// to FillSalesWithCommonMark.
        /// </summary>
        internal void EnsurePackedBeerExternalDataFilled(IOrder order)
        {
            var config = deps.ConfigService.Value.GetConfig();
            if (!config.IsUsePackedBeer)
                return;

            var products = deps.KegTapAndAmountDbOperations.Value.GetPackedBeerAlcoholMenuItemProductInfos().ToList();

            var orderBeerExternalData = order.ReadOrderExternalData<OrderCommonMarkInfoJson>(key: "PackedBeerAlcoholMarkingPlugin");
            // A line with no size passes a null size id to IsPackedBeer.
            var orderItems = order.Items
                .OfType<IOrderProductItem>()
                .Where(opi => !opi.Deleted && !opi.IsPrintTimeModifier && opi.Product.OuterEconomicActivityNomenclatureCode == null
                              && products.Any(pi => opi.Product.IsPackedBeer(opi.Size?.Id, pi)));

            // Every live packed beer line that the order tracker fills (a packed beer row in use
            // and no nomenclature code, which leaves it to the common mark) needs an external data
            // entry for its product with a GTIN filled in.
            if (orderItems.Any(opi => !orderBeerExternalData.Items.Any(i => i.ProductId == opi.Product.Id
                                                                            && !string.IsNullOrEmpty(i.Gtin))))
            {
                deps.Log.Value.Error(UIResources.CannotFinishOperationBecauseOfPackedBeer);
                deps.PluginOperations.Value.AddErrorMessage(UIResources.CannotFinishOperationBecauseOfPackedBeer,
                    UIResources.NotificationPluginName);
                throw new OperationCanceledException(UIResources.CannotFinishOperationBecauseOfPackedBeer);
            }
        }

        /// <summary>
        /// Applies to products that have a nomenclature code whose IsMarked is false, on order
        /// lines and on their assigned modifiers. Each such product needs an entry under the common
        /// mark key. The modifier branch is tested apart from the parent line's Deleted flag, and
        /// print-time modifiers are not excluded here.
        /// </summary>
        internal void EnsureCommonMarkExternalDataFilled(IOrder order)
        {
            if (!deps.ConfigService.Value.GetConfig().IsUseCommonMark)
                return;

            var orderBeerExternalData = order.ReadOrderExternalData<OrderCommonMarkInfoJson>(key: "CommonMarkAlcoholMarkingPlugin");

            var orderItems = order.Items
                .OfType<IOrderProductItem>();

            if (orderItems.Any(opi => (!opi.Deleted
                                       && opi.Product.OuterEconomicActivityNomenclatureCode != null
                                       && !opi.Product.OuterEconomicActivityNomenclatureCode.IsMarked
                                       && orderBeerExternalData.Items.All(i => i.ProductId != opi.Product.Id))
                                      || opi.AssignedModifiers.Any(
                                          omi => !omi.Deleted
                                                 && omi.Product.OuterEconomicActivityNomenclatureCode != null
                                                 && !omi.Product.OuterEconomicActivityNomenclatureCode.IsMarked
                                                 && orderBeerExternalData.Items.All(i => i.ProductId != omi.Product.Id))))
            {
                deps.Log.Value.Error(UIResources.CannotFinishOperationBecauseOfCommonMark);
                deps.PluginOperations.Value.AddErrorMessage(UIResources.CannotFinishOperationBecauseOfCommonMark,
                    UIResources.NotificationCommonMarkPluginName);
                throw new OperationCanceledException(UIResources.CannotFinishOperationBecauseOfCommonMark);
            }
        }

        /// <summary>
        /// Cocktail rollback runs only for an ErrorResult. Common mark processing needs direct
        /// document submission enabled. The packed beer mark step is called every time and gets the
        /// result whether it is a success or an error.
        /// </summary>
        public void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService os, IViewManager viewManager)
        {
            var config = deps.ConfigService.Value.GetConfig();
            if (config.IsUseStrongAlcohol)
            {
                if (result is ErrorResult errorResult)
                {
                    RollbackCocktailsOnFiscalError(chequeTask, errorResult);
                }
            }

            if (config.IsUseDirectOsuDocumentSubmission)
            {
                ProcessCommonMark(chequeTask, device, result);
            }

            ProcessPackedBeerMark(chequeTask, device, result);
        }

        /// <summary>
        /// Matches draught beer entries to cheque sales in two passes. Only sales with no commodity
        /// mark yet and with FFD 1.2 data are candidates. Returns null when there is no order or no
        /// beer entries.
        /// </summary>
        internal List<ChequeSale> FillSales(List<ChequeSale> sales, Guid orderId, bool isRefund)
        {
            var order = deps.PluginOperations.Value.TryGetOrderById(orderId);
            if (order == null)
                return null;

            var orderBeerData = order.ReadOrderExternalData<OrderBeerInfoJson>();
            if (!orderBeerData.Items.Any())
                return null;

            var sale = sales.ToList();
            var modifiedSales = sale.ToList();
            // Each beer entry is wrapped with an IsUsed flag so the second pass can skip entries
            // already matched.
            var orderBeerDataItems = orderBeerData.Items.Select(i => new BeerItemsAndIsUsed<OrderItemBeerInfoJson> { Value = i }).ToList();
            foreach (var orderBeerDataItem in orderBeerDataItems)
            {
                // First pass requires product and amount to match exactly, so entries with an
                // exact sale are placed before looser matching can take those sales.
                var saleItem = modifiedSales.FirstOrDefault(s => string.IsNullOrWhiteSpace(s.CommodityMark) && s.Ffd12 != null && s.ProductId == orderBeerDataItem.Value.ProductId && s.Amount == orderBeerDataItem.Value.Amount);
                if (saleItem == null) continue;

                SetFfdDataAndUpdateSaleAndBeerItemIsUsed(orderBeerDataItem, saleItem, modifiedSales, isRefund);
            }
            // Second pass matches on product alone, for entries still unused. Example: entries of
            // 0.5 and 0.3 for one product with a single 0.5 sale; 0.5 is matched in the first
            // pass, and 0.3 waits for this pass and takes the first remaining eligible sale of
            // that product.
            foreach (var orderBeerDataItem in orderBeerDataItems.Where(i => !i.IsUsed))
            {
                var saleItem = modifiedSales.FirstOrDefault(s => string.IsNullOrWhiteSpace(s.CommodityMark) && s.Ffd12 != null && s.ProductId == orderBeerDataItem.Value.ProductId);
                if (saleItem == null) continue;

                SetFfdDataAndUpdateSaleAndBeerItemIsUsed(orderBeerDataItem, saleItem, modifiedSales, isRefund);
            }

            return sale;
        }
    }
}
