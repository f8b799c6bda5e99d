/*
 * Implements the strong-alcohol buttons in the settings and operations menu. Each public method
 * carries a SettingOrOperation attribute that links it to a SettingsAndOperationsEnum value, and
 * receives the IViewManager it uses for dialogs. Most methods wrap their work in a try/catch that
 * logs the error and shows it in a popup. The settings methods read Config from the config
 * service, let the user edit one value, save the config, and for the sale-by-time values restart
 * the check task when that control is on. The two stock operations work on open-for-bottling
 * records keyed by excise stamp: one inventory spreads the gap between recorded and counted volume
 * over bottles as cocktail volume, and the other edits one stamp's volume or product and queues an
 * EGAIS status when the bottle's availability flips.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.AllowedDateTimeWeekSalesStrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.NotificationTerminals;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    /// <summary>
    /// Подкласс операций и настроек для крепкого алкоголя.
    /// </summary>
    public sealed class StrongAlcoholSettingsAndOperations : BaseSettingsAndOperations
    {
        #region Dependencies

        /// <summary>
        /// Each service is resolved from the container on the first access to .Value and then
        /// reused by this instance, so nothing is resolved for a button that is never pressed.
        /// </summary>
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
        private readonly Lazy<IStrongAlcoholOperations> strongAlcoholOperations = new Lazy<IStrongAlcoholOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholOperations>());
        private readonly Lazy<IStrongAlcoholSaleByTimeManager> strongAlcoholSaleByTimeManager = new Lazy<IStrongAlcoholSaleByTimeManager>(() => ContainerService.Instance.Resolve<IStrongAlcoholSaleByTimeManager>());
        private readonly Lazy<IStrongAlcoholDataOperations> strongAlcoholDataOperations = new Lazy<IStrongAlcoholDataOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholDataOperations>());

        #endregion

        private const int MinStrongAlcoholSaleTime = 0;
        private const int MaxStrongAlcoholSaleTimeInHours = 23;
        private const int MaxStrongAlcoholSaleTimeInMinutes = 59;
        private const int MinNotificationInterval = 1;
        /// <summary>
        /// Upper bound in minutes for the volume notification periodicity, checked in
        /// SetVolumeNotificationPeriodicityInMinutes; that method checks the lower bound with the
        /// literal 1.
        /// </summary>
        private const int MaxNotificationInterval = 60;

        [SettingOrOperation(SettingsAndOperationsEnum.SetStrongAlcoholNomenclatures)]
        public void SetStrongAlcoholNomenclatures(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Nomenclature}\" StrongAlcohol.");

                // Starts from the strong-alcohol items; cocktail liquor items are added only when
                // cocktails are tracked by tech card, so the update receives both sets together in
                // one list.
                List<IMenuItemProductInfoEntityItem> items = openForBottlingDbOperations.Value
                    .GetStrongAlcoholMenuItemProductInfos().ToList();
                if (configService.Value.GetConfig().IsCocktailsByTechCard)
                {
                    items.AddRange(openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos());
                }

                // UpdateMenuItemProductInfos takes the combined list and the resource message, so
                // both item kinds go through the same update path.
                UpdateMenuItemProductInfos(viewManager, items, UIResources.StrongAlcoholProductsChanged);
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while SetStrongAlcoholNomenclatures button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.SetFsrarId)]
        public void SetFsrarId(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.FSRARId}\".");

                // The edited value is written back into this same Config object and saved whole,
                // so any other fields it holds are saved unchanged.
                Config config = configService.Value.GetConfig();
                string oldFsrar = config.FsrarId;

                // The keyboard opens with the current FSRAR id filled in. The variable that
                // receives the result is named utmAddress, but it holds the FSRAR id.
                string utmAddress = viewManager.ShowKeyboard(UIResources.EnterFSRARId, oldFsrar, default, int.MaxValue, false);
                // Null means the user cancelled, and nothing is saved. An empty string is not
                // null, so an empty entry is saved as the new id.
                if (utmAddress is null)
                {
                    return;
                }

                config.FsrarId = utmAddress;
                configService.Value.SaveConfig(config);
                viewManager.ShowOkPopup(UIResources.Message, UIResources.FSRARIdChanged);
                log.Value.Info($"FsrarId changed from [{oldFsrar}] to [{utmAddress}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while SetFsrarId button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.SetUtmAddress)]
        public void SetUtmAddress(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.UtmAddress}\".");

                Config config = configService.Value.GetConfig();
                string oldUtmAddress = config.UtmAddress;

                // The keyboard opens with the current address filled in. As in SetFsrarId, only
                // null counts as cancel, so an empty entry is stored.
                string utmAddress = viewManager.ShowKeyboard(UIResources.EnterUtmAddress, oldUtmAddress, default, int.MaxValue, false);
                if (utmAddress is null)
                {
                    return;
                }

                config.UtmAddress = utmAddress;
                configService.Value.SaveConfig(config);
                viewManager.ShowOkPopup(UIResources.Message, UIResources.UtmAddressChanged);
                log.Value.Info($"UtmAddress changed from [{oldUtmAddress}] to [{utmAddress}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while SetUtmAddress button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.OpenForBottling)]
        public void OpenForBottling(IViewManager viewManager)
        {
            try
            {
                // The whole bottling flow runs inside the operations service. This method only
                // adds error handling around it.
                strongAlcoholOperations.Value.IsAddedProductForBottling(viewManager);
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while OpenForBottling button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
                // This button rethrows after the popup, unlike the others, so its caller sees the
                // failure as a cancelled operation instead of a normal return.
                throw new OperationCanceledException(e.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.InventariseStrongAlcoholLeftOvers)]
        public void InventariseStrongAlcoholLeftOvers(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.InventariseLeftovers}\".");

                // GetEnteredEan returns string.Empty when no EAN was entered, and the method then
                // stops without a message.
                var ean = strongAlcoholOperations.Value.GetEnteredEan(viewManager);
                if (ean == string.Empty)
                    return;

                var selectedProduct = strongAlcoholOperations.Value.GetSelectedProductByEan(viewManager, ean);
                if (selectedProduct == null)
                    return;

                // Menu items are matched to the chosen product through RawProductId. Cocktail
                // liquor items are added only in tech-card mode, the same way as in
                // SetStrongAlcoholNomenclatures.
                List<IMenuItemProductInfoEntityItem> strongAlcoholItems = openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().Where(x => x.RawProductId == selectedProduct.ProductId).ToList();
                if (configService.Value.GetConfig().IsCocktailsByTechCard)
                {
                    List<IMenuItemProductInfoEntityItem> items = openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos().Where(x => x.RawProductId == selectedProduct.ProductId).ToList();
                    strongAlcoholItems.AddRange(items);
                }

                // Finds orders in status New that have at least one product item whose Product.Id
                // equals the MenuItemId of a matched menu item, meaning orders that contain this
                // alcohol.
                List<IOrder> openOrders = PluginContext.Operations.GetOrders(false, true).Where(x => x.Status == OrderStatus.New).Where(x =>
                    x.Items.OfType<IOrderProductItem>().Any(y =>
                        strongAlcoholItems.Any(z => z.MenuItemId == y.Product.Id)
                    )
                ).ToList();

                // Keeps only banquet orders whose reserve exists and is not Closed. Any order
                // outside this subset blocks the inventory, as the next check shows.
                List<IOrder> reallyOpenOrders = openOrders.Where(x =>
                {
                    if (x.IsBanquetOrder)
                    {
                        if (x.ReserveId != null)
                        {
                            // Looks up the reserve only for banquet orders that have a ReserveId,
                            // so orders without one are never looked up.
                            var reserve = PluginContext.Operations.GetReserveById(x.ReserveId.Value);
                            if (reserve.Status != ReserveStatus.Closed)
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }).ToList();

                // Inventory is refused when an open order is not a banquet with an unclosed
                // reserve. The popup lists those order numbers. For example, three open orders
                // with one qualifying banquet list the other two numbers.
                if (openOrders.Any() && openOrders.Count != reallyOpenOrders.Count)
                {
                    viewManager.ShowErrorPopup(string.Format(UIResources.CannotProceedWhenStrongAlcoholInOpenedOrders,
                        string.Join(", ", openOrders.Except(reallyOpenOrders).Select(x => x.Number)
                            )));
                    return;
                }

                // Decimal mode lets the counted volume be entered in millilitres with a fractional
                // part.
                ExtendedInputDialogSettings extendedInputDialogSettings = new ExtendedInputDialogSettings
                {
                    NumericInputMode = NumericInputMode.Decimal,
                    TabTitleNumericString = UIResources.VolumeInMillis
                };


                var result = viewManager.ShowExtendedInputDialog(UIResources.InventariseLeftovers,
                    string.Join(Environment.NewLine, UIResources.EnterStrongAlcoholInventarizationVolume, $"[{selectedProduct.Name}]"), extendedInputDialogSettings) as StringInputDialogResult;
                // A null dialog result or a null Result means the dialog was cancelled. The method
                // then ends silently, with no success popup.
                if (result != null && result.Result != null)
                {
                    // Called before the bottlings are read, so whatever it changes for this
                    // product is already in place when the IsActiveInFront filter runs.
                    strongAlcoholDataOperations.Value.ActualizeIsActiveInFrontExciseStamps(new[] { selectedProduct.ProductId });

                    // decimal.Parse uses the current culture. Text it cannot parse throws
                    // FormatException, which the outer catch reports in a popup.
                    decimal inputedTotalVolume = decimal.Parse(result.Result);

                    log.Value.Info($"Entered volume for inventarisation: {inputedTotalVolume}, for product {selectedProduct.Name}");

                    // Only active bottles of this product that still have volume are used, oldest
                    // opening first. The write-off below therefore empties the oldest bottles
                    // before touching newer ones.
                    var bottlings = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                        .Where(x => x.ProductId == selectedProduct.ProductId && x.IsActiveInFront && x.ContainsAvailableVolume())
                        .OrderBy(x => x.OpeningDate)
                        .ToList();
                    if (!bottlings.Any())
                    {
                        log.Value.Error("No available volume found for product: " + selectedProduct.Name);
                        viewManager.ShowErrorPopup(string.Format(UIResources.NoVolumeForProductFound, selectedProduct.Name));
                        return;
                    }

                    // Available volumes are summed in litres. The entered value is in millilitres
                    // and is divided by 1000 before it is compared with this sum.
                    decimal totalAvailableVolume = bottlings.Sum(x => x.GetAvailableVolume());

                    decimal volumeToMoveToCocktails;
                    // Zero is a special entry meaning the bottles are empty, so the whole
                    // available balance becomes cocktail volume. In this branch inputedTotalVolume
                    // holds litres, while the log lines below print it with an ml label.
                    if (inputedTotalVolume == decimal.Zero)
                    {
                        log.Value.Info("Moving all available volume into cocktails.");
                        inputedTotalVolume = totalAvailableVolume;
                        volumeToMoveToCocktails = inputedTotalVolume;
                    }
                    else
                    {
                        // Cocktail volume is the recorded balance minus the counted amount. For
                        // example, bottles holding 0.7 L and 0.5 L give 1.2 L, and an entry of 300
                        // ml gives 1.2 − 0.3 = 0.9 L to write off.
                        volumeToMoveToCocktails = totalAvailableVolume - inputedTotalVolume / 1000M;
                    }

                    // A negative gap means more was counted than recorded. Nothing is written off,
                    // but the user still sees the success message.
                    if (volumeToMoveToCocktails < decimal.Zero)
                    {
                        log.Value.Info($"Entered volume {inputedTotalVolume} ml exceeds the available balance. There is nothing to write off as cocktails.");
                        viewManager.ShowOkPopup(UIResources.Message, UIResources.InventarisedSuccessfully);
                        return;
                    }

                    if (volumeToMoveToCocktails == decimal.Zero)
                    {
                        log.Value.Info($"Entered volume {inputedTotalVolume} ml equals the available balance. There is nothing to write off as cocktails.");
                        viewManager.ShowOkPopup(UIResources.Message, UIResources.InventarisedSuccessfully);
                        return;
                    }

                    // Pairs each excise stamp with the litres taken from it. The loop fills this
                    // list oldest bottle first until the gap is used up.
                    var exciseStampVolumeList = new List<(string exciseStamp, decimal cocktailVolume)>();
                    foreach (var bottling in bottlings)
                    {
                        if (volumeToMoveToCocktails <= decimal.Zero)
                            break;

                        var availableVolume = bottling.GetAvailableVolume();
                        // When the bottle holds less than what is still owed, it is emptied and
                        // the rest carries over to the next bottle. Otherwise it takes the
                        // remainder and the loop ends. With 0.9 L owed and bottles of 0.7 L then
                        // 0.5 L, this gives 0.7 L from the first bottle and 0.2 L from the second.
                        if (availableVolume - volumeToMoveToCocktails < decimal.Zero)
                        {
                            volumeToMoveToCocktails -= availableVolume;
                            exciseStampVolumeList.Add((bottling.ExciseStamp, availableVolume));
                        }
                        else
                        {
                            exciseStampVolumeList.Add((bottling.ExciseStamp, volumeToMoveToCocktails));
                            volumeToMoveToCocktails = decimal.Zero;
                        }
                    }

                    // One timestamp is shared by the queue call, the volume block and the server
                    // status, so all three carry the same moment.
                    DateTime timestamp = DateTime.Now;

                    try
                    {
                        // Litres are converted to whole millilitres for the queue. The explicit
                        // decimal-to-int cast truncates, so 0.2005 L becomes 200.
                        strongAlcoholOperations.Value.AddCocktailVolumesIntoQueue(
                            exciseStampVolumeList.Select(x => (x.exciseStamp, ((int?)(x.cocktailVolume * 1000))))
                                .ToList(), timestamp: timestamp);
                    }
                    catch (EgaisDataException e)
                    {
                        log.Value.Error($"EgaisDataException caught during inventarisation");

                        List<string> exciseStampsToChangeIsActiveInFront = new List<string>();

                        // Each of the three stamp lists reported by the exception is removed from
                        // the write-off and collected. The three lists are checked separately
                        // because each may be null or empty.
                        if (e.ExciseStamps != null && e.ExciseStamps.Any())
                        {
                            exciseStampVolumeList.RemoveAll(x => e.ExciseStamps.Contains(x.exciseStamp));
                            exciseStampsToChangeIsActiveInFront.AddRange(e.ExciseStamps);
                        }

                        if (e.ExciseStampsEmptyVolumes != null && e.ExciseStampsEmptyVolumes.Any())
                        {
                            exciseStampVolumeList.RemoveAll(x => e.ExciseStampsEmptyVolumes.Contains(x.exciseStamp));
                            exciseStampsToChangeIsActiveInFront.AddRange(e.ExciseStampsEmptyVolumes);
                        }

                        if (e.ExciseStampsAlcCodes != null && e.ExciseStampsAlcCodes.Any())
                        {
                            exciseStampVolumeList.RemoveAll(x => e.ExciseStampsAlcCodes.Contains(x.exciseStamp));
                            exciseStampsToChangeIsActiveInFront.AddRange(e.ExciseStampsAlcCodes);
                        }

                        if (exciseStampsToChangeIsActiveInFront.Any())
                        {
                            log.Value.Info("By EgaisDataException setting IsActiveInFront: False for " + string.Join(", ", exciseStampsToChangeIsActiveInFront));
                            // The rejected stamps are marked inactive in front, so later
                            // inventories skip them through the IsActiveInFront filter.
                            openForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInFront(exciseStampsToChangeIsActiveInFront, false);
                        }
                    }

                    // Stamps that survive the exception handling, or all of them when no exception
                    // occurred, are blocked locally and reported. If every stamp was rejected,
                    // only the success popup follows.
                    if (exciseStampVolumeList.Any())
                    {
                        var volumesToBlock =
                            exciseStampVolumeList.Select(x => (x.exciseStamp, x.cocktailVolume)).ToList();

                        // The records sent to the server are fetched before the block call, and
                        // only for the stamps being blocked.
                        var allOpenForBottlings =
                            openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts().Where(x =>
                                    volumesToBlock.Any(y => y.exciseStamp == x.ExciseStamp)).ToList();

                        // Blocks the cocktail litres for each stamp in the local store, tagged
                        // with the same inventory timestamp that went to the queue.
                        openForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(volumesToBlock,
                            inventorizationTimestamp: timestamp);

                        strongAlcoholOperations.Value.SendExciseStatusDataToServer(allOpenForBottlings, timestamp, ExciseStatus.Inventarisation);

                        log.Value.Info($"Inventarised " + string.Join(Environment.NewLine,
                            volumesToBlock.Select(x =>
                                $"exciseStamp: {x.exciseStamp}, cocktailVolume: {x.cocktailVolume}")));
                    }

                    viewManager.ShowOkPopup(UIResources.Message, UIResources.InventarisedSuccessfully);
                    log.Value.Info("InventariseStrongAlcoholLeftOvers successful.");
                }
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while InventariseStrongAlcoholLeftOvers button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Edits one opened bottle, found by its excise stamp: its volume, and optionally which
        /// product it belongs to. If the change makes the bottle go from having free volume to
        /// none, or back, the matching EGAIS status is queued.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.ChangeExciseStampVolume)]
        public void ChangeExciseStampVolume(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.ChangePoppedExciseStampVolume}\".");
                var exciseStamp = strongAlcoholOperations.Value.GetEnteredExciseStamp(viewManager);
                // Null from GetEnteredExciseStamp means the user cancelled.
                if (exciseStamp == null)
                    return;

                var allOpenForBottlings = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts().ToList();

                // SingleOrDefault throws if two records share the stamp. That exception reaches
                // the outer catch and is shown as an error popup.
                var productByExciseStamp = allOpenForBottlings.SingleOrDefault(x => x.ExciseStamp == exciseStamp);
                if (productByExciseStamp == null)
                {
                    viewManager.ShowErrorPopup(string.Format(UIResources.ExciseStampNotFound, exciseStamp));
                    return;
                }

                log.Value.Info(string.Format("Selected by excise stamp: {0}, a product id: {1}, name: {2}",
                    exciseStamp, productByExciseStamp.ProductId, productByExciseStamp.Name));

                // A null list from GetOpenForBottlingData means the user cancelled. The chooser
                // below offers only the products in this list.
                List<StrongAlcoholProductForBottling> productsForBottling = strongAlcoholOperations.Value.GetOpenForBottlingData(viewManager, openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos());
                if (productsForBottling == null)
                    return;

                var selectedProductForBottling = productsForBottling.SingleOrDefault(x =>
                    x.ProductId == productByExciseStamp.ProductId);
                // The stamp's product must appear in the list with a real id, because it is
                // preselected in the chooser. If it does not, the stamp is reported as not found.
                if (selectedProductForBottling == null ||
                    selectedProductForBottling.ProductId == Guid.Empty)
                {
                    viewManager.ShowErrorPopup(string.Format(UIResources.ExciseStampNotFound, exciseStamp));
                    return;
                }

                // The chooser opens with the current product selected. A null Result means the
                // chooser was closed without a choice.
                var chooserViewModel = new ChooserViewModel<StrongAlcoholProductForBottling>(UIResources.SelectProduct, productsForBottling, i => i.Name, selectedProductForBottling);
                windowsShower.Value.Show(chooserViewModel);
                var localSelectedProduct = (StrongAlcoholProductForBottling)chooserViewModel.Result;

                if (localSelectedProduct == null)
                    return;

                if (localSelectedProduct.ProductId != productByExciseStamp.ProductId)
                {
                    log.Value.Info(string.Format("Chosen another product(Guid: {0}, Name: {1}) than current(Guid: {2}, Name: {3})",
                        localSelectedProduct.ProductId,
                        localSelectedProduct.Name,
                        productByExciseStamp.ProductId,
                        productByExciseStamp.Name));

                    // Moving a stamp to another product asks for confirmation only when some of
                    // its volume is already used in cocktails or in closed orders. An untouched
                    // bottle moves without a prompt.
                    if ((productByExciseStamp.CocktailsVolume.GetValueOrDefault() != default
                         || productByExciseStamp.VolumeInClosedOrder.GetValueOrDefault() != default)
                        && !viewManager.ShowYesNoPopup(UIResources.Message,
                            string.Format(UIResources.ChangeExciseStampForAnotherSelectedProduct,
                                productByExciseStamp.Name)))
                        return;
                }

                // The stored volume is in litres. It is shown in millilitres, truncated by the int
                // cast, so 0.7005 L is shown as 700.
                int oldVolumeInMillis = (int)((productByExciseStamp.Volume ?? 0) * 1000);
                log.Value.Info(string.Format("Current volume in millis: [{0}] for product id {1}",
                    oldVolumeInMillis, productByExciseStamp.ProductId));

                string innerMessage = string.Join(Environment.NewLine,
                    string.Format(UIResources.CurrentBottleVolume, oldVolumeInMillis),
                    UIResources.EnterExciseStampVolume);

                // The dialog starts at 0, and any result of 0 or below ends the method with no
                // change.
                var inputVolume = viewManager.ShowInputDialog(innerMessage, InputDialogTypes.NumberAllPositive, 0) as NumberInputDialogResult;
                if (inputVolume != null && inputVolume.Number > 0)
                {
                    log.Value.Info(string.Format("Entered volume: {0} for exciseStamp: {1}",
                        inputVolume.Number, productByExciseStamp.ExciseStamp));

                    // The same volume on the same product needs no database write, but the user
                    // still sees the success message.
                    if (inputVolume.Number == oldVolumeInMillis && localSelectedProduct.ProductId == productByExciseStamp.ProductId)
                    {
                        log.Value.Info($"No db changes required, products and volumes are equal!");

                        viewManager.ShowOkPopup(UIResources.Message,
                            UIResources.ExciseStampVolumeChangedSuccess);
                        return;
                    }

                    // Converts the entered millilitres back to litres, the unit the database
                    // methods below receive.
                    decimal newStrongAlcoholLitersOfVolume = (decimal)inputVolume.Number / 1000;

                    var cocktailsVolume = productByExciseStamp.CocktailsVolume ?? 0m;

                    var closedOrderVolume = productByExciseStamp.VolumeInClosedOrder ?? 0m;
                    var usedVolume = cocktailsVolume + closedOrderVolume;

                    log.Value.Info($"Entered liters: {newStrongAlcoholLitersOfVolume}, cocktails volume: {productByExciseStamp.CocktailsVolume ?? 0m}, closed order volume: {productByExciseStamp.VolumeInClosedOrder ?? 0m}");

                    // The new volume may not be below what has already been used. For example, 0.2
                    // L in cocktails plus 0.1 L in closed orders makes 0.3 L used. An entry of 250
                    // ml asks whether to use 300 ml instead, and "no" cancels the change.
                    if (newStrongAlcoholLitersOfVolume < usedVolume)
                    {
                        var usedVolumeInMillis = (int)(usedVolume * 1000);

                        bool isConfirmUsedVolume = viewManager.ShowYesNoPopup(UIResources.Message,
                            string.Format(UIResources.EnteredVolumeIsLessThanUsed, usedVolumeInMillis));
                        if (isConfirmUsedVolume)
                        {
                            log.Value.Info($"User selected to enter used volume: {usedVolumeInMillis}");
                            newStrongAlcoholLitersOfVolume = usedVolume;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // A product change uses the call that updates the product id, product name and
                    // volume together. Otherwise only the volume is written.
                    if (localSelectedProduct.ProductId != productByExciseStamp.ProductId)
                    {
                        log.Value.Info($"Changing product with excise stamp volume to product id: {localSelectedProduct.ProductId}, product name: {localSelectedProduct.Name}, entered liters: {newStrongAlcoholLitersOfVolume}");
                        openForBottlingDbOperations.Value.ChangeExciseStampVolumeAndProduct(localSelectedProduct.ProductId, localSelectedProduct.Name, exciseStamp, newStrongAlcoholLitersOfVolume);
                    }
                    else
                    {
                        log.Value.Info($"Changing excise stamp volume to entered liters: {newStrongAlcoholLitersOfVolume}");
                        openForBottlingDbOperations.Value.ChangeExciseStampVolume(exciseStamp, newStrongAlcoholLitersOfVolume);
                    }

                    log.Value.Info(string.Format("[SUCCESS] ExciseStamp: {0} volume changed to [{1}] ml",
                        productByExciseStamp.ExciseStamp, inputVolume.Number));

                    // The volume change is already saved and confirmed to the user at this point.
                    // Failures in the status sync below are only logged and added as error
                    // messages, and the change stays saved.
                    viewManager.ShowOkPopup(UIResources.Message,
                        UIResources.ExciseStampVolumeChangedSuccess);

                    try
                    {
                        var localConfig = configService.Value.GetConfig();

                        // Without an FSRAR id no status can be queued, so the method ends here
                        // after recording an error message. The volume change stays saved.
                        if (string.IsNullOrEmpty(localConfig.FsrarId))
                        {
                            log.Value.Info($"FsrarId is not set in config, cannot send excise stamps status data to server.");
                            PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
                            return;
                        }

                        // The record is read again after the change so that its availability can
                        // be compared with productByExciseStamp, which still holds the values from
                        // before the edit.
                        var productAfterChanges = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts().Single(x => x.ExciseStamp == productByExciseStamp.ExciseStamp);
                        DateTime timestamp = DateTime.Now;

                        bool needUpdateLocalDb = false;

                        // A bottle that had free volume and now has none is reported as
                        // Inventarisation. One that had none and now has some is reported as
                        // Write_off. When availability does not change, nothing is queued.
                        if (productByExciseStamp.ContainsAvailableVolume() && !productAfterChanges.ContainsAvailableVolume())
                        {
                            log.Value.Info($"Sending to server excise stamps status {ExciseStatus.Inventarisation} data");
                            PluginContext.Operations.AddEgaisMarkStatusIntoQueue(new List<(string mark, string fsrarId, ExciseStatus exciseStatus, DateTime stausTimestamp)>
                            {
                                (productByExciseStamp.ExciseStamp, localConfig.FsrarId, ExciseStatus.Inventarisation, timestamp)
                            });

                            needUpdateLocalDb = true;
                        }
                        else if (!productByExciseStamp.ContainsAvailableVolume() && productAfterChanges.ContainsAvailableVolume())
                        {
                            log.Value.Info($"Sending to server excise stamps status {ExciseStatus.Write_off} data");
                            PluginContext.Operations.AddEgaisMarkStatusIntoQueue(new List<(string mark, string fsrarId, ExciseStatus exciseStatus, DateTime stausTimestamp)>
                            {
                                (productByExciseStamp.ExciseStamp, localConfig.FsrarId, ExciseStatus.Write_off, timestamp)
                            });

                            needUpdateLocalDb = true;
                        }

                        // The stamp is marked as sent only when a status was actually queued in
                        // this call.
                        if (needUpdateLocalDb)
                        {
                            log.Value.Info($"Successfully sent to server. Updating local db: " + productByExciseStamp.ExciseStamp + ".");
                            openForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(new List<string>
                            {
                                productByExciseStamp.ExciseStamp
                            }, true);

                            log.Value.Info($"Successfully updated local db");
                        }
                    }
                    catch (Exception e)
                    {
                        log.Value.Error("Error while ChangeExciseStampVolume.", e);
                        PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusData);
                    }
                }
            }
            catch (OperationCanceledException)
            { }
            catch (Exception e)
            {
                log.Value.Error($"Error while ChangeExciseStampVolume button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.SetStrongAlcoholSaleTimeInterval)]
        public void SetStrongAlcoholSaleTimeInterval(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.SaleInterval}\".");

                Config config = configService.Value.GetConfig();
                // The old schedule is kept so the log can show it next to the new one after
                // saving.
                IReadOnlyDictionary<DayOfWeek, StartEndTimeSpanConfigModel> oldAllowedTimeSpanWeekSalesStrongAlcohol = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();

                AllowedDateTimeWeekSalesStrongAlcoholViewModel viewModel = new AllowedDateTimeWeekSalesStrongAlcoholViewModel(oldAllowedTimeSpanWeekSalesStrongAlcohol);
                windowsShower.Value.Show(viewModel);

                // A null Result means the dialog was cancelled, and the saved schedule is left
                // unchanged.
                if (viewModel.Result is null)
                {
                    return;
                }

                config.SetAllowedTimeWeekSalesStrongAlcohol(viewModel.Result);
                configService.Value.SaveConfig(config);
                viewManager.ShowOkPopup(UIResources.SaleByTime, UIResources.SavedSaleInterval);
                log.Value.Info($"AllowedTimeWeekSalesStrongAlcohol changed from\n{AllowedTimeSpanWeekSalesStrongAlcoholHelper.GetStringValueForAllDaysOfWeek(oldAllowedTimeSpanWeekSalesStrongAlcohol)}\nto\n{AllowedTimeSpanWeekSalesStrongAlcoholHelper.GetStringValueForAllDaysOfWeek(viewModel.Result)}");

                // The config is read again after saving, and the check task is restarted only when
                // sale-by-time control is on, so the task picks up the new schedule.
                if (configService.Value.GetConfig().IsNeedStrongAlcoholSaleByTimeControl)
                {
                    strongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();
                }
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while SetStrongAlcoholSaleTimeInterval button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.SetNotificationTime)]
        public void SetNotificationTime(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.NotificationInterval}\".");
                Config config = configService.Value.GetConfig();
                // The dialog opens with the stored interval. Any positive number the dialog
                // returns is saved without a range check.
                NumberInputDialogResult result = viewManager.ShowInputDialog(UIResources.SetNotificationInterval, InputDialogTypes.NumberAllPositive, config.SaleTimeNotificationInMinutes) as NumberInputDialogResult;

                if (result is null)
                {
                    return;
                }

                int newNotificationInterval = result.Number;

                config.SaleTimeNotificationInMinutes = newNotificationInterval;
                configService.Value.SaveConfig(config);
                log.Value.Info($"Set notification interval: {newNotificationInterval}");
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.SavedNotificationInterval, newNotificationInterval));

                // The check task is restarted so that the new interval takes effect. This happens
                // only when sale-by-time control is on.
                if (config.IsNeedStrongAlcoholSaleByTimeControl)
                {
                    strongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();
                }
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while SetNotificationTime button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.SetNotificationDisplayPeriodicity)]
        public void SetNotificationDisplayPeriodicity(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.NotificationPeriodicity}\".");

                Config config = configService.Value.GetConfig();
                NumberInputDialogResult result = viewManager.ShowInputDialog(UIResources.SetNotificationPeriodicity, InputDialogTypes.NumberAllPositive, config.SaleTimeNotificationPeriodicityInMinutes) as NumberInputDialogResult;

                if (result is null)
                {
                    return;
                }

                int newNotificationPeriodicity = result.Number;

                // A periodicity longer than the notification interval is allowed, but only after
                // the user confirms it in a yes/no popup.
                if (newNotificationPeriodicity > config.SaleTimeNotificationInMinutes)
                {
                    if (!viewManager.ShowYesNoPopup(UIResources.Message, string.Format(UIResources.ShowNotificationPeriodicityOutOfNotificationInterval, newNotificationPeriodicity)))
                    {
                        return;
                    }
                }

                config.SaleTimeNotificationPeriodicityInMinutes = newNotificationPeriodicity;
                configService.Value.SaveConfig(config);
                log.Value.Info($"Set notification periodicity: {newNotificationPeriodicity}");
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.SavedSetNotificationPeriodicity, newNotificationPeriodicity));

                if (config.IsNeedStrongAlcoholSaleByTimeControl)
                {
                    strongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();
                }
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while SetNotificationDisplayPeriodicity button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.SetVolumeNotificationPeriodicityInMinutes)]
        public void SetVolumeNotificationPeriodicityInMinutes(IViewManager viewManager)
        {
            try
            {
                log.Value.Info("Pressed \"Set Volume Notification Periodicity\".");

                Config config = configService.Value.GetConfig();

                // The dialog is shown again after each out-of-range entry. The loop ends only when
                // the user cancels or enters a value from 1 to MaxNotificationInterval (60).
                while (true)
                {
                    NumberInputDialogResult result = viewManager.ShowInputDialog(
                        UIResources.VolumeNotificationInterval,
                        InputDialogTypes.NumberAllPositive,
                        config.VolumeNotificationPeriodicityInMinutes) as NumberInputDialogResult;

                    if (result is null)
                        return;

                    // NumberAllPositive input is still checked against 1 here, so a zero entry
                    // shows an error and the dialog asks again.
                    if (result.Number < 1)
                    {
                        viewManager.ShowErrorPopup(UIResources.NotificationMinTimeError);
                        continue;
                    }

                    if (result.Number > MaxNotificationInterval)
                    {
                        viewManager.ShowErrorPopup(UIResources.NotificationMaxTimeError);
                        continue;
                    }

                    config.VolumeNotificationPeriodicityInMinutes = result.Number;
                    configService.Value.SaveConfig(config);

                    log.Value.Info($"Set volume notification periodicity: {result.Number} minutes");

                    viewManager.ShowOkPopup(UIResources.Message,
                        string.Format(UIResources.VolumeCheckIntervalSet, result.Number));
                    break;
                }
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while setting volume notification periodicity: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.ConfigureNotificationTerminals)]
        public void ConfigureNotificationTerminals(IViewManager viewManager)
        {
            try
            {
                log.Value.Info("Pressed \"Notification Terminals\".");

                Config config = configService.Value.GetConfig();

                // A null terminal list becomes an empty collection. This same collection is handed
                // to the view model and read back after the dialog closes.
                var terminalList = new ObservableCollection<TerminalConfigModel>(config.Terminals ?? new List<TerminalConfigModel>());

                var viewModel = new NotificationTerminalsViewModel(
                    config.IsAllTerminalsSelected,
                    terminalList,
                    config.IsUseVolumeNotifications);

                windowsShower.Value.Show(viewModel);

                // Only an explicit true result saves the settings. A false or null result discards
                // all edits.
                if (viewModel.Result != true)
                    return;

                // Only the all-terminals flag and the terminal list are written back. The
                // IsUseVolumeNotifications value given to the view model is not saved here.
                config.IsAllTerminalsSelected = viewModel.IsAllTerminalsSelected;
                // The saved terminals are copied from the collection the dialog worked on, so the
                // edits made to it during the dialog are what gets stored.
                config.Terminals = terminalList.ToList();

                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message, UIResources.NotificationsSettingsSaved);

                log.Value.Info($"Notification terminals settings saved. " +
                    $"IsAllTerminalsSelected: {config.IsAllTerminalsSelected}, " +
                    $"Enabled terminals: {string.Join(", ", config.Terminals.Where(t => t.IsEnabled).Select(t => t.Name))}");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while ConfigureNotificationTerminals button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }
    }
}
