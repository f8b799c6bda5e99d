/*
 * Runs the strong-alcohol workflow: opening bottles for pour sales by scanning an EAN, a volume
 * and excise stamps; writing sold or refunded volumes off against open bottles; and reporting
 * excise stamp statuses and cocktail volumes to the server queue and to UTM. The interactive
 * methods chain IViewManager dialogs. A null from a dialog helper means cancel or skip, an empty
 * string means finished or rejected input, and during stamp scanning OperationCanceledException
 * signals a rejected scan that has already been shown to the user. Status reporting compares
 * open-for-bottling rows read before a local database change with the rows read after it, so
 * callers must take that earlier read first. Stamps and sale rows are flagged sent locally only
 * after the queue call that carries them returned without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using StrongAlcoholProductForBottling = Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects.StrongAlcoholProductForBottling;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using EgaisDataException = Brarovo.Front.Api.Exceptions.EgaisDataException;
using ICashRegisterInfo = Brarovo.Front.Api.Data.Device.ICashRegisterInfo;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    /// <summary>
    /// Holds no state of its own beyond the dependency set. Results pass from one call to the next
    /// only through the local database and through the lists callers pass in, and some of those
    /// lists are modified in place.
    /// </summary>
    internal sealed class StrongAlcoholOperations : IStrongAlcoholOperations
    {
        /// <summary>
        /// All collaborators are reached through .Value on this object at the point of use:
        /// configuration, log, database operations, plugin operations, UTM exchange, barcode helper
        /// and window shower. SendCocktailsInBatchesAsync is the only method that copies any of
        /// them into locals.
        /// </summary>
        readonly IStrongAlcoholOperationsDependencies deps;

        public StrongAlcoholOperations(IStrongAlcoholOperationsDependencies deps)
        {
            this.deps = deps;
        }

        /// <summary>
        /// Returns true only after a bottle record has been saved locally. It returns false on
        /// configuration errors, a rejected EAN, no product chosen, a cancelled or non-positive
        /// volume, or a cancelled stamp scan. A failure while queueing the Opened status after the
        /// save is reported to the user but still returns true.
        /// </summary>
        public bool IsAddedProductForBottling(IViewManager viewManager, Guid? productId, string productName, bool? isCocktailVolume)
        {
            var config = deps.ConfigService.Value.GetConfig();
            var configErrors = config.GetStrongAlcoholConfigErrors();
            if (configErrors.Any())
            {
                viewManager.ShowErrorPopup(string.Join("\n", configErrors));
                return false;
            }

            // Only string.Empty stops the flow here. A null EAN, which comes from the Skip button,
            // carries on, so the product lookup and the stored record both proceed without a
            // barcode.
            var ean = GetEnteredEan(viewManager);
            if (ean == string.Empty)
                return false;

            // When the caller already supplies a product, the EAN is used only for the stored
            // record. Otherwise the user picks a product in a chooser, which is preselected from
            // the EAN's product when one is found.
            if (productId == null)
            {
                var frontProduct = GetSelectedProductByEan(viewManager, ean);
                if (frontProduct == null)
                    return false;

                productId = frontProduct.ProductId;
                productName = frontProduct.Name;
            }

            var dialogResult = viewManager.ShowInputDialog(
                string.Format(UIResources.EnterStrongAlcoholVolume, productName),
                InputDialogTypes.Number, 0);

            if (dialogResult == null)
                return false;

            // The number is treated as milliliters: it is logged as ml and divided by 1000 before
            // storing, so 700 becomes 0.7 liters. Zero, negative values and any non-numeric result
            // type are refused with an error popup.
            if (dialogResult is not NumberInputDialogResult result || result.Number <= 0)
            {
                deps.Log.Value.Info("Could not get volume!");
                viewManager.ShowErrorPopup(string.Format(UIResources.CouldNotGetVolume, productName));
                return false;
            }

            deps.Log.Value.Info($"Entered volume: {result.Number}");

            var enteredExciseStamps = GetScannedExciseStamps(productName, result.Number, isCocktailVolume, viewManager);
            if (enteredExciseStamps == null)
                return false;

            // One timestamp is shared by the local record and every queued status item, so both
            // sides record the same opening time.
            var openStatusDTime = DateTime.Now;

            // The bottle is saved locally before the server call, so it exists in the plugin even
            // when queueing fails below.
            deps.OpenForBottlingDbOperations.Value
                .AddOpenForBottling(productId.Value, productName, enteredExciseStamps, ean, openStatusDTime,
                    result.Number / 1000m);

            // Each scanned stamp becomes one Opened status tuple carrying the configured FsrarId
            // and the shared opening time.
            var statusEgaisItems = enteredExciseStamps.Select(x => (x, config.FsrarId, ExciseStatus.Opened, openStatusDTime)).ToList();
            try
            {
                deps.Log.Value.Info($"Sending to server excise stamps status {ExciseStatus.Opened} data");

                deps.PluginOperations.Value.AddEgaisMarkStatusIntoQueue(statusEgaisItems);

                deps.Log.Value.Info("Successfully sent to server excise stamps status data, updating local db:" +
                                    Environment.NewLine + string.Join(Environment.NewLine, enteredExciseStamps));

                // Stamps are flagged sent only after AddEgaisMarkStatusIntoQueue returned without
                // throwing. On an exception the flag update is skipped, the user gets a
                // notification, and execution continues to the success popup.
                deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(enteredExciseStamps, true);

                deps.Log.Value.Info("Successfully updated local db");
            }
            catch (Exception exception)
            {
                deps.Log.Value.Error("Error while AddOpenedExciseStampsDataIntoQueue.", exception);

                deps.PluginOperations.Value
                    .AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusData);
            }

            deps.Log.Value.Info(
                $"New product added for bottling - name: [{productName}], volume(ml): [{result.Number}], excise stamps count of: [{enteredExciseStamps.Count}]");

            // The plural wording, which includes the stamp count, is used only when more than one
            // stamp was scanned.
            var successMessage = enteredExciseStamps.Count > 1
                ? string.Format(UIResources.ProductSuccessfullyPoppedForBottlingWithMarksCount, productName, result.Number, enteredExciseStamps.Count)
                : string.Format(UIResources.ProductSuccessfullyPoppedForBottling, productName, result.Number);
            viewManager.ShowOkPopup(UIResources.Message, successMessage);

            return true;
        }

        /// <summary>
        /// Repeats stamp scans until the user finishes or cancels. It returns null on a confirmed
        /// cancel, or when the user finishes with nothing scanned. Otherwise it returns the
        /// distinct stamps in scan order. A stamp that fails validation, the duplicate check or an
        /// activity check is reported and the prompt repeats, so one bad scan never ends the
        /// operation.
        /// </summary>
        List<string> GetScannedExciseStamps(string productName, int millis, bool? isCocktail, IViewManager viewManager)
        {
            var exciseStamps = new List<string>();

            while (true)
            {
                // Declared outside the try so the EgaisDataException handler can log the stamp
                // that failed.
                string exciseStamp = null;
                try
                {
                    exciseStamp = GetEnteredExciseStamp(viewManager, productName, millis, exciseStamps.Count, isCocktail, checkOpenedDate: true);
                    if (exciseStamp == null)
                    {
                        // Cancelling after stamps were scanned asks for confirmation. Answering no
                        // resumes scanning with the list kept; answering yes, or cancelling with
                        // an empty list, abandons the scan.
                        if (exciseStamps.Any() && !viewManager.ShowYesNoPopup(UIResources.Confirmation, UIResources.ConfirmationCancelOpenForBottlingOperation))
                            continue;

                        deps.Log.Value.Info("Excise stamps scan operation cancelled!");

                        return null;
                    }

                    // Empty input, meaning Finish on a blank field, ends scanning. If nothing has
                    // been scanned yet, it counts as a cancel.
                    if (exciseStamp == string.Empty)
                    {
                        if (!exciseStamps.Any())
                            return null;

                        break;
                    }

                    // Duplicates within the same operation are rejected here. Stamps already
                    // opened earlier are rejected inside GetEnteredExciseStamp through its
                    // opened-date check.
                    if (exciseStamps.Contains(exciseStamp))
                    {
                        viewManager.ShowErrorPopup(UIResources.ExciseStampAlreadyScanned);
                        continue;
                    }

                    var config = deps.ConfigService.Value.GetConfig();

                    // The return value is not used. Only an exception raised by this check,
                    // handled in the catch blocks below, keeps the stamp out of the list.
                    if (config.IsCheckExciseStampActivityInFront)
                        deps.PluginOperations.Value.ExistsEgaisMarkInfo(new List<string> {exciseStamp}, config.FsrarId);

                    if (config.IsCheckExciseStampActivityInUtm)
                    {
                        // A UtmExceptionResult rejects the stamp and shows the UTM error. Any
                        // other result type lets the stamp through.
                        var checkResult = deps.UtmExchangeManager.Value.CheckExciseStampsAvailability(new[] { exciseStamp });
                        if (checkResult is UtmExceptionResult exceptionResult)
                        {
                            viewManager.ShowOkPopup(UIResources.ExciseStampTestNotPassed, exceptionResult.Error, UIResources.Close);
                            continue;
                        }
                    }

                    exciseStamps.Add(exciseStamp);
                }
                catch (OperationCanceledException)
                {
                }
                catch (EgaisDataException e)
                {
                    // GetEnteredExciseStamp throws OperationCanceledException after showing its
                    // own error, so that handler stays silent and the prompt repeats. For
                    // EgaisDataException, an empty user message means the stamp is dropped without
                    // a popup. Otherwise a non-empty not-found list replaces the message, and
                    // unequal FsrarId and zero-volume lists each append a line to it.
                    var message = e.GetFrontMarkCheckUserMessage();
                    if (String.IsNullOrEmpty(message))
                        continue;
                    if (e.ExciseStamps != null && e.ExciseStamps.Any())
                    {
                        deps.Log.Value.Error(
                            $"Could not open for bottling excise stamp which is not found in braratroFront: {exciseStamp}");
                        message = UIResources.ExciseStampInFrontNotFound;
                    }

                    if (e.ExciseStampsUnequalFsrarIds != null && e.ExciseStampsUnequalFsrarIds.Any())
                    {
                        deps.Log.Value.Error(
                            $"Could not open for bottling excise stamp with unequal fsrarId in braratroFront: {exciseStamp}");
                        message = string.Join(Environment.NewLine, message, UIResources.ExciseStampInFrontUnequalFsrarId);
                    }

                    if (e.ExciseStampsEmptyVolumes != null && e.ExciseStampsEmptyVolumes.Any())
                    {
                        deps.Log.Value.Error(
                            $"Could not open for bottling excise stamp where excise stamp volume is 0 in braratroFront: {exciseStamp}");
                        message = string.Join(Environment.NewLine, message, UIResources.EmptyExciseStampInFront);
                    }

                    viewManager.ShowErrorPopup(message);
                }
                catch (AggregateException e)
                {
                    // AggregateException shows only its inner exception's message. In this case
                    // and in the general case below, the stamp is not added and scanning
                    // continues.
                    deps.Log.Value.Error(e.Message, e);
                    viewManager.ShowErrorPopup(e.InnerException?.Message);
                }
                catch (Exception e)
                {
                    deps.Log.Value.Error("CheckExciseStampsAvailability", e);
                    viewManager.ShowErrorPopup(e.ExceptionMessages());
                }
            }

            return exciseStamps;
        }

        /// <summary>
        /// Asks the user which configured product is being opened and returns the chosen entry. It
        /// returns null when GetOpenForBottlingData has shown configuration or product setup
        /// errors.
        /// </summary>
        public StrongAlcoholProductForBottling GetSelectedProductByEan(IViewManager viewManager, string ean)
        {
            IProduct frontProduct = null;
            if (!string.IsNullOrEmpty(ean))
            {
                // A null or empty EAN skips the lookup, so frontProduct stays null and the chooser
                // falls back to its first entry.
                frontProduct = deps.PluginOperations.Value.GetProductByBarcode(ean);
                deps.Log.Value.Info($"By entered ean: {ean} received from front {(frontProduct == null ? "nothing!" : $"product id: { frontProduct.Id}, name: {frontProduct.Name}")}");
            }

            var menuItemProductInfoEntityItems = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos();
            var pluginProducts = GetOpenForBottlingData(viewManager, menuItemProductInfoEntityItems.ToList());
            if (pluginProducts == null)
                return null;

            // Preselection follows two links: the front product id to a product info row by
            // MenuItemId, then that row's RawProductId to a chooser entry. With
            // IsCocktailsByTechCard on and no match among strong alcohol rows, cocktail liquor
            // rows are searched as well.
            var strongAlcoholByFrontProduct = menuItemProductInfoEntityItems.FirstOrDefault(x => x.MenuItemId == frontProduct?.Id);
            if (deps.ConfigService.Value.GetConfig().IsCocktailsByTechCard && strongAlcoholByFrontProduct == null)
            {
                strongAlcoholByFrontProduct = deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos()
                    .FirstOrDefault(x => x.MenuItemId == frontProduct?.Id);
            }
            var productItem = pluginProducts.FirstOrDefault(x => x.ProductId == strongAlcoholByFrontProduct?.RawProductId);
            
            // With no matching entry, the first product in name order is preselected.
            // pluginProducts is never empty here, because GetOpenForBottlingData returns null
            // instead of an empty list.
            var chooserViewModel = new ChooserViewModel<StrongAlcoholProductForBottling>(
                UIResources.SelectProduct,
                pluginProducts,
                i => i.Name,
                productItem ?? pluginProducts.FirstOrDefault());
            
            deps.WindowsShower.Value.Show(chooserViewModel);
            // A plain cast: a null Result passes through, and a Result of another type throws
            // InvalidCastException.
            return (StrongAlcoholProductForBottling)chooserViewModel.Result;
        }

        /// <summary>
        /// Returns null when the user presses Skip, string.Empty after showing an error for blank
        /// or invalid input, and the scanned text unchanged when IsEanValid accepts it. The blank
        /// check trims only spaces, so a value made only of other whitespace is passed on to
        /// validation.
        /// </summary>
        public string GetEnteredEan(IViewManager viewManager)
        {
            var ean = GetEnteredCode(viewManager, UIResources.ScanEan, cancelBtnText: UIResources.Skip);
            if (ean == null)
                return null;

            deps.Log.Value.Info($"Entered EAN: {ean}");

            if (ean.Trim(' ') == string.Empty)
            {
                viewManager.ShowErrorPopup(UIResources.EanCannotBeEmpty);
                return string.Empty;
            }

            if (deps.BarcodeHelper.Value.IsEanValid(ean))
                return ean;

            deps.Log.Value.Info($"Ean: {ean} with length: {ean.Length} is not valid!");
            viewManager.ShowErrorPopup(UIResources.EanIsInvalid);
            return string.Empty;
        }

        /// <summary>
        /// Builds the chooser list from product info rows that pass WhereProductAvailableInPlugin,
        /// sorted by raw product name. Configuration errors and an empty product set are shown
        /// together in one popup and the method returns null, so callers treat null as already
        /// reported.
        /// </summary>
        public List<StrongAlcoholProductForBottling> GetOpenForBottlingData(IViewManager viewManager, IList<IMenuItemProductInfoEntityItem> menuItemProductInfoEntityItems)
        {
            var config = deps.ConfigService.Value.GetConfig();
            var configErrors = config.GetStrongAlcoholConfigErrors();

            var productItems =
                menuItemProductInfoEntityItems
                    .WhereProductAvailableInPlugin(config.IsShowProductsWithoutDishes, deps.OpenForBottlingDbOperations.Value.GetCocktailDishesInUse(config))
                    .OrderBy(i => i.RawProductName).ToList();

            // Adds to the list returned by GetStrongAlcoholConfigErrors, so an empty product set
            // is reported in the same popup as any configuration errors.
            if (!productItems.Any())
                configErrors.Add(UIResources.StrongAlcoholProductsNotConfiguredError);

            if (configErrors.Any())
            {
                viewManager.ShowErrorPopup(string.Join("\n", configErrors));
                return null;
            }

            var pluginProducts = productItems
                .Select(i => new StrongAlcoholProductForBottling(i.RawProductId, i.RawProductName, i.Volume)).ToList();

            return pluginProducts;
        }

        /// <summary>
        /// Builds the product choices for changing an opened bottle's volume. Unlike
        /// GetOpenForBottlingData, it excludes products sold as products in open orders unless
        /// IsShowProductsWithoutDishes is set, and an empty filter result is not an error.
        /// </summary>
        public List<StrongAlcoholProductForBottling> GetProductsForExciseStampVolumeChange(
            IViewManager viewManager,
            IOpenForBottlingEntityItem openedBottle)
        {
            var config = deps.ConfigService.Value.GetConfig();
            var configErrors = config.GetStrongAlcoholConfigErrors();
            if (configErrors.Any())
            {
                viewManager.ShowErrorPopup(string.Join("\n", configErrors));
                return null;
            }
            // A null list from the database is treated as an empty one.
            var menuItemProductInfoEntityItems = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos() 
                                                 ?? new List<IMenuItemProductInfoEntityItem>();
            // With IsShowProductsWithoutDishes set, an empty set is passed, so no product is
            // excluded as sold in open orders.
            var productIdsPrintedInCheque = config.IsShowProductsWithoutDishes
                ? new HashSet<Guid>()
                : StrongAlcoholOrderVolumeCalculator.GetProductIdsSoldAsProductInOpenOrders(deps.PluginOperations?.Value, menuItemProductInfoEntityItems, deps.Log?.Value);

            var cocktailDishesInUse = deps.OpenForBottlingDbOperations.Value.GetCocktailDishesInUse(config);
            var products = menuItemProductInfoEntityItems
                .WhereProductAvailableInPlugin(config.IsShowProductsWithoutDishes, cocktailDishesInUse, productIdsPrintedInCheque)
                .Select(i => new StrongAlcoholProductForBottling(i.RawProductId, i.RawProductName, i.Volume))
                .ToList();

            // The opened bottle's own product is kept selectable even when the filter removed it,
            // so its volume can still be changed. Name and volume come from its product row when
            // one is found; otherwise the bottle's name and zero volume are used.
            if (products.All(x => x.ProductId != openedBottle.ProductId))
            {
                var info = menuItemProductInfoEntityItems
                    .FirstOrDefault(x => x != null && x.IsProductRow() && x.RawProductId == openedBottle.ProductId);
                deps.Log.Value.Info($"Product of the opened bottle (id: {openedBottle.ProductId}, " +
                                    $"name: {openedBottle.Name}) is not available in the plugin nomenclature. " +
                                    "It is added to the choice so that the volume of the opened bottle can be changed.");
                products.Add(new StrongAlcoholProductForBottling(
                    openedBottle.ProductId,
                    info?.RawProductName ?? openedBottle.Name,
                    info?.Volume ?? decimal.Zero));
            }

            // Sorting happens after the append, so an added entry also appears in name order.
            return products.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Returns null when the dialog is dismissed, and otherwise the typed text or the scanned
        /// barcode, untrimmed. Any other dialog result type throws ArgumentOutOfRangeException.
        /// </summary>
        string GetEnteredCode(IViewManager viewManager, string title, string okBtnText = null, string cancelBtnText = null)
        {
            var dialog = viewManager.ShowExtendedKeyboardDialog(title, "", true, int.MaxValue, false, false, false, true, okBtnText, cancelBtnText);
            if (dialog == null)
                return null;

            return dialog switch
            {
                StringInputDialogResult stringResult => stringResult.Result,
                BarcodeInputDialogResult barcodeResult => barcodeResult.Barcode,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Sends the cocktail volume summed per excise stamp and flags the sale rows as sent. At
        /// most batch-size stamps go in one synchronous call. Larger sets are handed to
        /// SendCocktailsInBatchesAsync, which then flags the rows itself, and this method returns
        /// without flagging any. The orderSaleData list is modified: rows with rejected stamps are
        /// removed before the remaining ids are flagged.
        /// </summary>
        public void AddCocktailVolumesIntoQueue(List<IOrderSaleDataEntityItem> orderSaleData, IRestaurantSection restaurantSection, DateTime chequeDateTime)
        {
            var config = deps.ConfigService.Value.GetConfig();
            var user = deps.PluginOperations.Value.GetUser(deps.PluginOperations.Value.GetCredentials());
            var fsrarId = config.FsrarId;

            try
            {
                deps.Log.Value.Info("Start sending cocktails to server.");

                // Rows are summed per stamp, so (A,30), (A,20), (B,50) give [(A,50), (B,50)]. The
                // int? cast gives the element type (string, int?) that SendCocktailsInBatchesAsync
                // takes.
                var cocktailVolumes = orderSaleData
                    .GroupBy(x => x.ExciseStamp)
                    .Select(x => (x.Key, Sum: (int?)x.Sum(y => y.CocktailsVolume))).ToList();

                var batchSize = config.GetCocktailsToServerBatchSize();

                // A count equal to the batch size still takes the single-call path. Only a
                // strictly larger count starts batching.
                if (cocktailVolumes.Count > batchSize)
                {
                    var batchTimeOut = config.GetCocktailsToServerBatchTimeout();
                    deps.Log.Value.Info($"Cocktails volumes count: {cocktailVolumes.Count} > batch size: {batchSize}. Starting background worker.");

                    // The background work gets its own copy of the grouped list. orderSaleData
                    // itself is passed unchanged, and that work later removes rows from it.
                    var productsSnapshot = cocktailVolumes.ToList();

                    // The task is not awaited. An async method runs synchronously until its first
                    // incomplete await, so the first batch is sent before this method returns and
                    // the later batches follow after delays. A fault is only logged by the
                    // continuation.
                    _ = SendCocktailsInBatchesAsync(productsSnapshot, orderSaleData, restaurantSection, fsrarId, chequeDateTime, batchSize, batchTimeOut)
                        .ContinueWith(t => deps.Log.Value.Error(
                                "Error in background sending of cocktails volumes to server.", t.Exception?.GetBaseException()),
                                TaskContinuationOptions.OnlyOnFaulted);
                    return;
                }
                
                deps.PluginOperations.Value
                    .AddEgaisMarkEventForCocktailsVolume(cocktailVolumes, fsrarId, chequeDateTime, user, restaurantSection);

                deps.Log.Value.Info("Successfully added volumes into cocktails.");

                foreach (var item in cocktailVolumes)
                {
                    deps.Log.Value.Info(
                        $"Excise stamp: {item.Key}, volume: {item.Sum}, fsrarId: {fsrarId}, chequeDate: {chequeDateTime}, user: {user.Name}, section: {restaurantSection?.Name}");
                }
            }
            catch (EgaisDataException ex)
            {
                // The notification lists the distinct names of every product in the sale data, not
                // only the failing ones. Then every row whose stamp appears in any of the
                // exception's stamp lists is removed, so only the remaining rows are flagged sent
                // below.
                var productNames = orderSaleData.Select(x => deps.PluginOperations.Value.TryGetProductById(x.ProductId)?.Name).Distinct();
                deps.PluginOperations.Value.AddErrorMessage(
                    string.Format(UIResources.CouldNotWriteOffCocktailsVolumeToServerOnSessionClosing,
                        string.Join(", ", productNames)),
                    UIResources.NotificationStrongAlcoholPluginName);

                orderSaleData.RemoveAll(x =>
                    (ex.ExciseStamps != null && ex.ExciseStamps.Contains(x.ExciseStamp)) ||
                    (ex.ExciseStampsAlcCodes != null && ex.ExciseStampsAlcCodes.Contains(x.ExciseStamp)) ||
                    (ex.ExciseStampsEmptyVolumes != null && ex.ExciseStampsEmptyVolumes.Contains(x.ExciseStamp)) ||
                    (ex.ExciseStampsUnequalFsrarIds != null && ex.ExciseStampsUnequalFsrarIds.Select(a => a.exciseStamp).Contains(x.ExciseStamp)));

                if (ex.ExciseStamps != null && ex.ExciseStamps.Any())
                {
                    deps.Log.Value.Error(
                        $"Excise stamps not found while processing AddEgaisMarkEventForCocktailsVolume.");
                }

                if (ex.ExciseStampsAlcCodes != null && ex.ExciseStampsAlcCodes.Any())
                {
                    deps.Log.Value.Error(
                        $"Excise stamps invalid alc codes in braratroFront while processing AddEgaisMarkEventForCocktailsVolume.");
                }

                if (ex.ExciseStampsEmptyVolumes != null && ex.ExciseStampsEmptyVolumes.Any())
                {
                    deps.Log.Value.Error(
                        $"Excise stamps volume is 0 in braratroFront while processing AddEgaisMarkEventForCocktailsVolume.");
                }

                // A non-empty unequal FsrarId list is logged together with its distinct FsrarIds.
                // Otherwise the generic error is logged, using the inner exception's message when
                // it has one.
                if (ex.ExciseStampsUnequalFsrarIds != null && ex.ExciseStampsUnequalFsrarIds.Any())
                {
                    deps.Log.Value.Error(
                        $"Excise stamps unequal fsrarId: '{string.Join(",", ex.ExciseStampsUnequalFsrarIds.Select(x => x.fsrarId).Distinct())}' in braratroFront while processing AddEgaisMarkEventForCocktailsVolume.");
                }
                else
                {
                    deps.Log.Value.Error($"Error while processing AddEgaisMarkEventForCocktailsVolume: " +
                        (string.IsNullOrEmpty(ex.InnerException?.Message) ? ex.Message : ex.InnerException.Message), ex);
                }
            }
            catch (Exception e)
            {
                // Any other failure returns before flagging, leaving every row unflagged.
                deps.Log.Value.Error("Fatal exception caught during cafe session close while creating acts in braratroFront: " + e.ExceptionMessages());
                return;
            }

            // When every row was removed, no database call is made.
            if (!orderSaleData.Any()) 
                return;
            
            deps.OrderSaleDataDbOperations.Value.SetSentToServerData(orderSaleData.Select(x => x.Id).ToList());
        }

        /// <summary>
        /// Sends the grouped volumes in slices of batchSize, waiting batchTimeOut seconds between
        /// slices, and collects the stamps counted as processed. Afterwards it cuts orderSaleData
        /// down to rows whose stamp was processed and flags them sent. An unexpected exception
        /// stops further slices, but rows from slices already handled are still flagged.
        /// </summary>
        internal async Task SendCocktailsInBatchesAsync(
            List<(string Key, int? Sum)> products,
            List<IOrderSaleDataEntityItem> orderSaleData,
            IRestaurantSection restaurantSection,
            string fsRarId,
            DateTime chequeDateTime,
            int batchSize,
            int batchTimeOut)
        {
            var logger = deps.Log.Value;
            var pluginOps = deps.PluginOperations.Value;
            // The user is looked up here once for the whole run, separately from the lookup done
            // by AddCocktailVolumesIntoQueue.
            var user = pluginOps.GetUser(pluginOps.GetCredentials());
            HashSet<string> processedStamps = new();

            // With 250 stamps and batchSize 100, slices start at 0, 100 and 200 with sizes 100,
            // 100 and 50. The remaining counts logged are 250, 150 and 50, and the third slice is
            // the last because 50 equals 250 - 200.
            for (int i = 0; i < products.Count; i += batchSize)
            {
                var batch = products.GetRange(i, Math.Min(batchSize, products.Count - i));
                logger.Info($"Processing batch size: {batch.Count}, remaining: {products.Count - i}.");
                // isLastBatch skips the delay after the final slice, so no wait follows the last
                // send.
                var isLastBatch = batch.Count == (products.Count - i);

                try
                {
                    pluginOps.AddEgaisMarkEventForCocktailsVolume(batch, fsRarId, chequeDateTime, user, restaurantSection);
                    // Stamps count as processed only after the call returned without throwing.
                    processedStamps.UnionWith(batch.Select(x => x.Key));

                    logger.Info($"Batch sent successfully. Count: {batch.Count}, sent date: {chequeDateTime}");
                }
                catch (EgaisDataException e)
                {
                    {
                        var productNames = orderSaleData
                            .Select(x => deps.PluginOperations.Value.TryGetProductById(x.ProductId)?.Name)
                            .Distinct();
                        deps.PluginOperations.Value.AddErrorMessage(
                            string.Format(UIResources.CouldNotWriteOffCocktailsVolumeToServerOnSessionClosing,
                            string.Join(", ", productNames)),
                            UIResources.NotificationStrongAlcoholPluginName);

                        // Stamps named in any of the exception's lists are rejected, and the other
                        // stamps of the same slice still count as processed. Named stamps outside
                        // this slice change nothing, because only this slice's keys are added.
                        var invalidStamps = new HashSet<string>();

                        if (e.ExciseStamps != null && e.ExciseStamps.Any())
                        {
                            invalidStamps.UnionWith(e.ExciseStamps);
                            deps.Log.Value.Error("Excise stamps not found while processing AddEgaisMarkEventForCocktailsVolume.");
                        }
                        if (e.ExciseStampsEmptyVolumes != null && e.ExciseStampsEmptyVolumes.Any())
                        {
                            invalidStamps.UnionWith(e.ExciseStampsEmptyVolumes);
                            deps.Log.Value.Error("Excise stamps volume is 0 in braratroFront while processing AddEgaisMarkEventForCocktailsVolume.");
                        }
                        if (e.ExciseStampsAlcCodes != null && e.ExciseStampsAlcCodes.Any())
                        {
                            invalidStamps.UnionWith(e.ExciseStampsAlcCodes);
                            deps.Log.Value.Error("Excise stamps invalid alc codes in braratroFront while processing AddEgaisMarkEventForCocktailsVolume.");
                        }
                        if (e.ExciseStampsUnequalFsrarIds != null && e.ExciseStampsUnequalFsrarIds.Any())
                        {
                            invalidStamps.UnionWith(e.ExciseStampsUnequalFsrarIds.Select(x => x.exciseStamp));
                            deps.Log.Value.Error(
                            $"Excise stamps unequal fsrarId: '{string.Join(",", e.ExciseStampsUnequalFsrarIds.Select(x => x.fsrarId).Distinct())}' in braratroFront while processing AddEgaisMarkEventForCocktailsVolume.");
                        }
                        else
                        {
                            // Reached only when the unequal FsrarId list is empty. It logs the
                            // inner exception's message, or the exception's own message when the
                            // inner one is missing or empty.
                            deps.Log.Value.Error($"Error while processing AddEgaisMarkEventForCocktailsVolume: " +
                                (string.IsNullOrEmpty(e.InnerException?.Message) ? e.Message : e.InnerException.Message), e);
                        }

                        processedStamps.UnionWith(batch.Where(x => !invalidStamps.Contains(x.Key)).Select(x => x.Key));
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception ends the loop. Stamps of this slice and of all later
                    // slices are never counted as processed.
                    logger.Error("Unexpected critical error in background batch: " + ex.Message, ex);
                    break;
                }

                if (!isLastBatch)
                {
                    // Awaiting the delay returns control to the caller on the first wait. The
                    // remaining slices and the final flagging run afterwards, independently of
                    // AddCocktailVolumesIntoQueue.
                    await Task.Delay(TimeSpan.FromSeconds(batchTimeOut));
                }
            }

            if (processedStamps != null)
            {
                // Removes from the caller's list the rows whose stamps were rejected or belong to
                // slices that failed or were never sent.
                orderSaleData.RemoveAll(x => !processedStamps.Contains(x.ExciseStamp));
            }

            if (!orderSaleData.Any())
                return;

            foreach (var orderData in orderSaleData)
            {
                deps.Log.Value.Info(
                $"Excise stamp: {orderData.ExciseStamp}, volume: {orderData.CocktailsVolume}, fsrarId: {fsRarId}, user: {user.Name}, section: {restaurantSection?.Name}");
            }
            
            deps.OrderSaleDataDbOperations.Value.SetSentToServerData(orderSaleData.Select(x => x.Id).ToList());
        }

        /// <summary>
        /// Returns null on cancel, string.Empty for blank input, and the stamp when it is valid. An
        /// invalid stamp, or (with checkOpenedDate) a stamp that already has a stored opening date,
        /// shows an error popup and then throws OperationCanceledException, so callers must catch
        /// it and treat the input as rejected.
        /// </summary>
        public string GetEnteredExciseStamp(
            IViewManager viewManager,
            string productName,
            int millis,
            int exciseStampsCount,
            bool? isCocktail,
            bool checkOpenedDate = false)
        {
            // With a product name, the title shows the name, the volume in ml and the number of
            // stamps scanned so far. Without one, a generic title is used.
            var title = string.IsNullOrEmpty(productName)
                ? UIResources.ScanExciseStamp
                : string.Format(UIResources.ScanExciseStampForProduct, productName, millis, exciseStampsCount);
            var exciseStamp = GetEnteredCode(viewManager, title, okBtnText: UIResources.Finish);
            if (exciseStamp == null)
                return null;

            // The blank check runs before logging and validation, so Finish on an empty field is
            // never logged as an entered stamp.
            if (exciseStamp.Trim(' ') == string.Empty)
                return string.Empty;

            deps.Log.Value.Info($"Entered excise stamp: {exciseStamp}");

            if (!deps.BarcodeHelper.Value.IsExciseStampValid(exciseStamp))
            {
                deps.Log.Value.Info($"Excise stamp: {exciseStamp} with length: {exciseStamp.Length} not valid!");

                viewManager.ShowErrorPopup(string.IsNullOrEmpty(productName) 
                    ? UIResources.ExciseStampIsInvalid 
                    : string.Format(UIResources.ExciseStampIsInvalidForProduct, productName));
                throw new OperationCanceledException();
            }

            if (!checkOpenedDate) 
                return exciseStamp;

            // isCocktail is passed through to the lookup. A non-null date means the stamp is
            // already opened for bottling, and that date appears in the error.
            var date = deps.OpenForBottlingDbOperations.Value.GetExciseStampOpenedDate(null, exciseStamp, isCocktail);
            if (date == null) 
                return exciseStamp;

            deps.Log.Value.Info($"Excise stamp: {exciseStamp} already exists {date}!");
            viewManager.ShowErrorPopup(string.Format(UIResources.ExciseStampAlreadyOpenedForBottling, date));
            throw new OperationCanceledException();
        }

        /// <summary>
        /// A stricter wrapper over TryGetDataFromDevice. A virtual device throws
        /// OperationCanceledException, while an error result or an unreachable register returns
        /// false. A register that answers with session status 2, a zero cheque number, a zero
        /// session number or an empty serial number also throws, with a message naming the device.
        /// True means all three values are non-zero or non-empty.
        /// </summary>
        public bool TryGetCashRegisterData(
            ICashRegisterInfo device,
            PostResult result,
            out int chequeNumber,
            out int sessionNumber,
            out string deviceNumber,
            out int? sessionStatus)
        {
            if (device.IsVirtual)
            {
                throw new OperationCanceledException(String.Format(UIResources.VirtualFiscalError, device.Name));
            }

            if(!TryGetDataFromDevice(device, result, out chequeNumber, out sessionNumber, out deviceNumber, out sessionStatus))
                return false;

            if (sessionStatus == 2)
            {
                throw new OperationCanceledException(String.Format(UIResources.SessionExpired, device.Name));
            }

            deps.Log.Value.Info($"Retrieved cheque number: {chequeNumber}, device number: {deviceNumber}, shift: {sessionNumber}");

            if (chequeNumber == 0)
                throw new OperationCanceledException(string.Format(UIResources.CouldNotGetFiscalChequeNumber, device.Name));

            if (sessionNumber == 0)
                throw new OperationCanceledException(string.Format(UIResources.CouldNotGetFiscalSessionNumber, device.Name));

            if (string.IsNullOrEmpty(deviceNumber))
                throw new OperationCanceledException(string.Format(UIResources.CouldNotGetFiscalSerialNumber, device.Name));

            return true;
        }


        /// <summary>
        /// The out values are reset first, so every false return leaves 0, 0, an empty string and
        /// null. An ErrorResult from the preceding post or a virtual device skips the register
        /// query. A null status object still returns true with zeros, so the non-zero checks are
        /// left to TryGetCashRegisterData.
        /// </summary>
        public bool TryGetDataFromDevice(
            ICashRegisterInfo device,
            PostResult result,
            out int chequeNumber,
            out int sessionNumber,
            out string deviceNumber,
            out int? sessionStatus)
        {
            chequeNumber = 0;
            sessionNumber = 0;
            deviceNumber = string.Empty;
            sessionStatus = null;
            if (result is ErrorResult || device.IsVirtual)
            {
                return false;
            }

            var statusFields = new List<CashRegisterStatusField>
            {
                CashRegisterStatusField.OfdDocumentNumber,
                CashRegisterStatusField.SessionNumber,
                CashRegisterStatusField.SerialNumber,
                CashRegisterStatusField.SessionStatus
            };

            try
            {
                var registerStatus = deps.PluginOperations.Value
                    .GetCashRegisterStatus(device, statusFields, deps.PluginOperations.Value.GetDefaultCredentials());

                chequeNumber = registerStatus?.OfdDocumentNumber ?? 0;
                sessionNumber = registerStatus?.SessionNumber ?? 0;
                // The serial number stored on the device info takes precedence. The register's
                // reported serial is used only when that one is null, so an empty string on the
                // device is kept.
                deviceNumber = device.SerialNumber ?? registerStatus?.SerialNumber;
                sessionStatus = registerStatus?.SessionStatus;
                return true;
            }
            catch (AgentOperationFailedException ex)
            {
                // Only AgentOperationFailedException is turned into false. Any other exception
                // from the status query reaches the caller.
                deps.Log.Value.Warn("Cannot reach fiscal register '" + device.Name + "': " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends each product to UTM as a separate document. It splits the input into products UTM
        /// accepted and a map of rejected ones, keyed by stamp, menu item and product and pointing
        /// to the product name. Once any entry for a stamp is rejected, later products with the
        /// same stamp are recorded as rejected without being sent. A result that is neither
        /// UtmOkResult nor UtmExceptionResult leaves the product out of both outputs.
        /// </summary>
        public (List<StrongAlcoholProduct> sentProducts, Dictionary<(string exciseStamp, Guid menuItemId, Guid productId), string> unsentProuductNames) GetSentToUtmStrongAlcoholProducts(
            List<StrongAlcoholProduct> strongAlcoholProducts, ChequeTaskData chequeTaskData, bool isRefund)
        {
            var sentProducts = new List<StrongAlcoholProduct>();
            var unsentProductNames = new Dictionary<(string exciseStamp, Guid menuItemId, Guid productId), string>();
            foreach (var unsentProduct in strongAlcoholProducts)
            {
                // A repeated key is skipped entirely, so the map keeps one entry per key and its
                // first name.
                if (unsentProductNames.ContainsKey((unsentProduct.ExciseStamp, unsentProduct.MenuItemId, unsentProduct.ProductId)))
                    continue;

                if (unsentProductNames.Any(x => x.Key.exciseStamp == unsentProduct.ExciseStamp))
                {
                    var productName = deps.PluginOperations.Value.TryGetProductById(unsentProduct.MenuItemId)?.Name;
                    unsentProductNames.Add((unsentProduct.ExciseStamp, unsentProduct.MenuItemId, unsentProduct.ProductId), productName);
                    continue;
                }

                // The call blocks until the asynchronous send completes, so products are sent
                // strictly one after another.
                var task = deps.UtmExchangeManager.Value.SendUtmDocument(chequeTaskData, isRefund, new[] { unsentProduct }).ConfigureAwait(false);
                var sendResult = task.GetAwaiter().GetResult();

                switch (sendResult)
                {
                    case UtmOkResult ok:
                        deps.Log.Value.Info("Sent Utm document responded SUCCESS: " + ok.Sign);
                        sentProducts.Add(unsentProduct);
                        break;
                    case UtmExceptionResult exception:
                        var productName = deps.PluginOperations.Value.TryGetProductById(unsentProduct.MenuItemId)?.Name;
                        var message = (string.IsNullOrEmpty(productName) ? "" : $"{UIResources.ProductName}: {productName}, ") +
                                      string.Format(UIResources.UTMResponse, exception.Error);
                        deps.Log.Value.Error(message ?? "");

                        // Rows for this stamp are read before the local updates below, so
                        // SendExciseStatusDataToServer can compare this earlier state with the
                        // updated rows.
                        var wastedDatas = deps.OpenForBottlingDbOperations.Value
                            .GetAllOpenForBottlingProducts().Where(x => x.ExciseStamp == unsentProduct.ExciseStamp).ToList();

                        // When UTM reports missing stamps, their UTM availability is set to false
                        // and a NotFound status is queued. A volume correction for this stamp
                        // stores the corrected volume and, when that volume is zero, queues
                        // NoVolume. Any other error only records the product as rejected. Every
                        // error also adds a user notification.
                        if (exception.MissingExciseStamps.Any())
                        {
                            deps.Log.Value.Info("Missing excise stamps in UTM, " + string.Join(", ", exception.MissingExciseStamps));
                            unsentProductNames.Add((unsentProduct.ExciseStamp, unsentProduct.MenuItemId, unsentProduct.ProductId), productName);
                            deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInUtm(exception.MissingExciseStamps, false);
                            SendExciseStatusDataToServer(wastedDatas, DateTime.Now, ExciseStatus.NotFound);
                        }
                        else if (exception.VolumeCorrectionStamps.ContainsKey(unsentProduct.ExciseStamp))
                        {
                            deps.Log.Value.Info("Actual volume stamps error in UTM, " + string.Join(", ", exception.VolumeCorrectionStamps.First()));
                            unsentProductNames[(unsentProduct.ExciseStamp, unsentProduct.MenuItemId, unsentProduct.ProductId)] = productName;
                            var newVolume = exception.VolumeCorrectionStamps[unsentProduct.ExciseStamp];
                            deps.OpenForBottlingDbOperations.Value.ChangeExciseStampVolume(unsentProduct.ExciseStamp, newVolume);
                            if (newVolume == 0)
                            {
                                SendExciseStatusDataToServer(wastedDatas, DateTime.Now, ExciseStatus.NoVolume);
                            }
                        }
                        else
                        {
                            unsentProductNames.Add((unsentProduct.ExciseStamp, unsentProduct.MenuItemId, unsentProduct.ProductId), productName);
                        }

                        deps.PluginOperations.Value.AddErrorMessage(message, UIResources.NotificationStrongAlcoholPluginName);
                        break;
                }
            }

            return (sentProducts, unsentProductNames);
        }

        /// <summary>
        /// Writes sold or refunded volumes off locally, queues the resulting status changes and
        /// adds the closing event carrying the cheque data. Volumes arrive in ml and are blocked in
        /// liters, so 50 becomes 0.05 and a null volume becomes 0.
        /// </summary>
        public void ProcessVolumesIntoClosed(List<StrongAlcoholProduct> strongAlcoholProducts, ChequeTaskData chequeTaskData, bool isRefund)
        {
            // This read must happen before BlockStrongAlcoholClosedOrderVolumes.
            // SendExciseStatusDataToServer reports only stamps whose available volume changed
            // between these rows and the rows it reads after the write-off.
            var wastedDatas = deps.OpenForBottlingDbOperations.Value
                .GetAllOpenForBottlingProducts().Where(x => strongAlcoholProducts.Any(y => y.ExciseStamp == x.ExciseStamp))
                .ToList();

            var validData = strongAlcoholProducts.Select(x => (x.ExciseStamp, (x.Volume ?? 0) / 1000m)).ToList();
            deps.OpenForBottlingDbOperations.Value.BlockStrongAlcoholClosedOrderVolumes(validData, chequeTaskData.ChequeDateTime);
            deps.Log.Value.Info("Clear portion volumes are successfully written off locally in plugin.");

            // The event data keeps volumes in ml, with an empty string for a missing EAN and zero
            // for a missing sum.
            var productDatas = strongAlcoholProducts.Select(x => (x.ProductId, x.Volume, x.ExciseStamp, x.Ean ?? string.Empty, Sum: x.Sum ?? 0)).ToList();
            var fsRarId = deps.ConfigService.Value.GetConfig().FsrarId;
            var user = deps.PluginOperations.Value.GetUser(deps.PluginOperations.Value.GetDefaultCredentials());

            // A refund reports bottles that regained volume as Opened, and a sale reports bottles
            // that ran out as NoVolume.
            SendExciseStatusDataToServer(wastedDatas, chequeTaskData.ChequeDateTime, isRefund ? ExciseStatus.Opened : ExciseStatus.NoVolume);

            deps.PluginOperations.Value.AddEventToProcessProductDatasIntoClosed(productDatas, fsRarId, chequeTaskData.ChequeDateTime,
                user, chequeTaskData.DeviceNumber, chequeTaskData.SessionNumber.ToString(), chequeTaskData.ChequeNumber.ToString());

            productDatas.ForEach(x => deps.Log.Value.Info(
                                $"Added egais mark event into closed volume, exciseStamp: {x.ExciseStamp}, " +
                                $"fsrar: {fsRarId}, chequeDate: {chequeTaskData.ChequeDateTime}, deviceNumber: {chequeTaskData.DeviceNumber}, " +
                                $"volume: {x.Volume}, user: {user.Name}, sale price: {x.Sum}"));
        }

        /// <summary>
        /// Queues statuses for every open-for-bottling row not yet flagged sent. Each row gets one
        /// status: NotFound when it is inactive in UTM or in front, otherwise NoVolume when it has
        /// no available volume, otherwise Opened. The operation date is the row's last operation
        /// date, or now when it has none. Any exception is logged and shown once; batches queued
        /// before it stay flagged sent.
        /// </summary>
        public void SendAllUnsentExciseStampsStatusToServer()
        {
            try
            {
                deps.Log.Value.Info("Started SendAllUnsentExciseStampsToServer method. Preparing data to send.");

                var config = deps.ConfigService.Value.GetConfig();

                if (string.IsNullOrEmpty(config.FsrarId))
                {
                    deps.Log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");

                    deps.PluginOperations.Value
                        .AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                            UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
                    return;
                }

                // Where is deferred, so this filter runs again for each enumeration below.
                var unsentScannedExciseStamps =
                    deps.OpenForBottlingDbOperations
                        .Value
                        .GetAllOpenForBottlingProducts()
                        .Where(x => !x.IsSentToServer);

                if (!unsentScannedExciseStamps.Any())
                {
                    deps.Log.Value.Info("Open for bottling products not found, nothing to send to server.");
                    return;
                }

                var unsentNotActiveBottlings = unsentScannedExciseStamps
                    .Where(x => !x.IsActiveInUtm || !x.IsActiveInFront)
                    .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.NotFound,
                        !x.LastOperationDate.HasValue ? DateTime.Now : x.LastOperationDate.Value)).ToList();

                var unsentNoVolumeBottlings = unsentScannedExciseStamps
                    .Where(x => !unsentNotActiveBottlings.Any(y => y.Item1 == x.ExciseStamp) && !x.ContainsAvailableVolume())
                    .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.NoVolume,
                        !x.LastOperationDate.HasValue ? DateTime.Now : x.LastOperationDate.Value)).ToList();

                var unsentOpened = unsentScannedExciseStamps
                    .Where(x => !unsentNotActiveBottlings.Any(y => y.Item1 == x.ExciseStamp)
                                && !unsentNoVolumeBottlings.Any(y => y.Item1 == x.ExciseStamp))
                    .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.Opened,
                        !x.LastOperationDate.HasValue ? DateTime.Now : x.LastOperationDate.Value)).ToList();

                // Opened statuses are queued first, then NotFound, then NoVolume; a failure in one
                // group stops the groups after it.
                if (unsentOpened.Any())
                {
                    deps.Log.Value.Info($"Sending to server exciseStamps Opened status data: {Environment.NewLine}" +
                                        string.Join(Environment.NewLine, unsentOpened.Select(x => x.Item1)));
                    SendToServer(unsentOpened);
                }

                if (unsentNotActiveBottlings.Any())
                {
                    deps.Log.Value.Info($"Sending to server exciseStamps NotFound status data: {Environment.NewLine}" +
                                        string.Join(Environment.NewLine, unsentNotActiveBottlings.Select(x => x.Item1)));
                    SendToServer(unsentNotActiveBottlings);
                }

                if (unsentNoVolumeBottlings.Any())
                {
                    deps.Log.Value.Info($"Sending to server exciseStamps NoVolume status data: {Environment.NewLine}" +
                                        string.Join(Environment.NewLine, unsentNoVolumeBottlings.Select(x => x.Item1)));
                    SendToServer(unsentNoVolumeBottlings);
                }
            }
            catch (Exception exception)
            {
                deps.Log.Value.Error("Error while SendAllUnsentExciseStampsToServer.", exception);

                deps.PluginOperations.Value
                    .AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusData);
            }
        }

        /// <summary>
        /// The largest number of status items sent in one AddEgaisMarkStatusIntoQueue call from
        /// SendToServer.
        /// </summary>
        const int SendToServerBatchSize = 100;
        /// <summary>
        /// Queues the items in slices of at most 100 and flags each slice's stamps sent right after
        /// that slice is queued, so 250 items go out as 100, 100 and 50. An exception stops the
        /// loop and propagates, leaving earlier slices flagged and later ones unflagged.
        /// </summary>
        void SendToServer(List<(string exciseStamp, string fsrarId, ExciseStatus exciseStatusCode, DateTime operationDate)> data)
        {
            for (int i = 0, total = data.Count; i < total; i += SendToServerBatchSize)
            {
                int count = Math.Min(SendToServerBatchSize, total - i);
                var batch = data.GetRange(i, count);

                deps.Log.Value.Info($"Sending batch: {count}");

                deps.PluginOperations.Value.AddEgaisMarkStatusIntoQueue(batch);

                deps.Log.Value.Info("Successfully sent to server excise stamps status data, updating local db");

                var stampsToUpdate = new List<string>(count);
                for (int j = 0; j < count; j++)
                {
                    stampsToUpdate.Add(batch[j].exciseStamp);
                }
                deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(stampsToUpdate, true);

                deps.Log.Value.Info("Successfully updated local db");
            }
        }

        /// <summary>
        /// Queues a status only for stamps whose state changed in the direction that status
        /// describes. It compares the caller's earlier rows with the rows now in the database:
        /// Opened when available volume returned, NoVolume when it ran out, NotFound when UTM
        /// activity went from true to false. Any other status value queues nothing. Exceptions are
        /// caught, logged and shown as a notification.
        /// </summary>
        public void SendExciseStatusDataToServer(IList<IOpenForBottlingEntityItem> beforeUpdateOpenForBottlings, DateTime statusDTime, ExciseStatus status)
        {
            try
            {
                deps.Log.Value.Info("Started SendExciseStatusDataToServer method. Preparing data to send.");

                var config = deps.ConfigService.Value.GetConfig();

                if (string.IsNullOrEmpty(config.FsrarId))
                {
                    deps.Log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");

                    deps.PluginOperations.Value
                        .AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                            UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
                    return;
                }

                var afterUpdateOpenForBottlings = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
                if (!afterUpdateOpenForBottlings.Any())
                {
                    deps.Log.Value.Info("Open for bottling products not found, nothing to send to server.");
                    return;
                }

                // An unset time is replaced by the current time.
                if (statusDTime == default || statusDTime == DateTime.MinValue)
                {
                    statusDTime = DateTime.Now;
                }

                var unsentOpenForBottlings = new List<(string exciseStamp, string fsrarId, ExciseStatus exciseStatusCode, DateTime operationDate)>();
                switch (status)
                {
                    case ExciseStatus.Opened:
                        // A stamp is matched only if it appears in both reads. Rows added or
                        // removed between the two reads are never reported.
                        unsentOpenForBottlings = afterUpdateOpenForBottlings
                            .Where(x => beforeUpdateOpenForBottlings.Any(y => y.ExciseStamp == x.ExciseStamp
                                && !y.ContainsAvailableVolume() && x.ContainsAvailableVolume()))
                            .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.Opened, statusDTime))
                            .ToList();
                        break;
                    case ExciseStatus.NoVolume:
                        unsentOpenForBottlings = afterUpdateOpenForBottlings
                            .Where(x => beforeUpdateOpenForBottlings.Any(y => y.ExciseStamp == x.ExciseStamp
                                && y.ContainsAvailableVolume() && !x.ContainsAvailableVolume()))
                            .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.NoVolume, statusDTime))
                            .ToList();
                        break;
                    case ExciseStatus.NotFound:
                        unsentOpenForBottlings = afterUpdateOpenForBottlings
                            .Where(x => beforeUpdateOpenForBottlings.Any(y => y.ExciseStamp == x.ExciseStamp
                                && y.IsActiveInUtm && !x.IsActiveInUtm))
                            .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.NotFound, statusDTime))
                            .ToList();
                        break;
                }

                if (!unsentOpenForBottlings.Any())
                {
                    deps.Log.Value.Info("No unsent excise stamps found to send to server.");
                    return;
                }

                deps.Log.Value.Info($"Sending to server excise stamps status {status} data");

                deps.PluginOperations.Value.AddEgaisMarkStatusIntoQueue(unsentOpenForBottlings);

                deps.Log.Value.Info("Successfully sent to server excise stamps status data");

                // Only the stamps actually queued are flagged sent.
                deps.OpenForBottlingDbOperations.Value
                    .UpdateExciseStampsIsSentToServer(unsentOpenForBottlings.Select(x => x.exciseStamp).ToList(), true);
                deps.Log.Value.Info("Successfully updated local db");

            }
            catch (Exception exception)
            {
                deps.Log.Value.Error("Error while SendExciseStatusDataToServer.", exception);

                deps.PluginOperations.Value
                    .AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusData);
            }
        }

        /// <summary>
        /// Splits a required volume in ml across open bottles of one product and returns the amount
        /// taken per stamp, plus the ml that could not be covered. Returned cocktail volume is used
        /// first, newest bottle first, then available volume of active bottles, oldest first. When
        /// inMemoryUsedLiters is given it is read and updated per stamp, so calls sharing it do not
        /// hand out the same liters twice. excludeStamps is only read.
        /// </summary>
        public (List<(string exciseStamp, string ean, int volume)> allocations, int remainingVolumeMl) CalculateDirectAllocation(
            Guid productId, int requiredVolumeMl, ISet<string> excludeStamps, bool isCocktails,
            IList<IOpenForBottlingEntityItem> openForBottlingProducts, decimal localReturnVolumeLiters = 0m,
            Dictionary<string, decimal> inMemoryUsedLiters = null)
        {
            var allocations = new List<(string exciseStamp, string ean, int volume)>();
            // The work is done in liters, so 150 ml becomes 0.15.
            var remainingVolume = (decimal)requiredVolumeMl / 1000m;

            if (excludeStamps == null)
                excludeStamps = new HashSet<string>();

            // This phase runs only for cocktails with a positive local return volume. It considers
            // bottles with positive Volume and CocktailsVolume, newest opening date first, capped
            // by both the total return volume and each bottle's CocktailsVolume.
            if (isCocktails && localReturnVolumeLiters > 0)
            {
                var returnedProducts = openForBottlingProducts
                    .Where(x => x.ProductId == productId &&
                                x.Volume > 0 && x.CocktailsVolume > 0 &&
                                !excludeStamps.Contains(x.ExciseStamp))
                    .OrderByDescending(x => x.OpeningDate);
                var remainingReturnVolume = localReturnVolumeLiters;
                foreach (var item in returnedProducts)
                {
                    if (remainingReturnVolume <= 0)
                        break;

                    if (remainingVolume <= 0)
                        break;

                    decimal returnedVolume = item.CocktailsVolume ?? 0m;
                    decimal alreadyUsed = 0m;
                    if (inMemoryUsedLiters != null && inMemoryUsedLiters.TryGetValue(item.ExciseStamp, out var usedReturned))
                        alreadyUsed = usedReturned;

                    // Example: a return total of 0.1, a bottle CocktailsVolume of 0.06 and 0.02
                    // already used give available = min(0.1, 0.06) - 0.02 = 0.04 liters.
                    decimal available = Math.Min(remainingReturnVolume, returnedVolume) - alreadyUsed;
                    if (available <= 0)
                        continue;

                    decimal needed = Math.Min(available, remainingVolume);

                    // Truncation drops fractions of a ml: 0.0505 liters takes 50 ml, yet the
                    // remaining volume drops by the full 0.0505. The emitted ml can therefore sum
                    // to slightly less than requested. Below 0.001 liters, takeMl is 0 and nothing
                    // is recorded or subtracted.
                    int takeMl = (int)Math.Truncate(needed * 1000m);
                    if (takeMl > 0)
                    {
                        allocations.Add((item.ExciseStamp, item.Ean, takeMl));
                        remainingVolume -= needed;
                        remainingReturnVolume -= needed;
                        if (inMemoryUsedLiters != null)
                            inMemoryUsedLiters[item.ExciseStamp] = alreadyUsed + needed;
                    }
                }
            }

            if (remainingVolume <= 0)
                return (allocations, 0);

            // Active means IsActiveInFront for cocktails and IsActiveInUtm otherwise. Bottles with
            // no available volume or an excluded stamp are skipped, and the oldest opened bottle
            // is used first.
            var filteredActiveProducts = openForBottlingProducts
                .Where(x => (isCocktails ? x.IsActiveInFront : x.IsActiveInUtm)
                    && x.ProductId == productId && x.ContainsAvailableVolume()
                    && !excludeStamps.Contains(x.ExciseStamp))
                .OrderBy(x => x.OpeningDate);
            foreach (var item in filteredActiveProducts)
            {
                if (remainingVolume <= 0)
                    break;

                decimal alreadyUsed = 0m;
                if (inMemoryUsedLiters != null && inMemoryUsedLiters.TryGetValue(item.ExciseStamp, out var usedActive))
                    alreadyUsed = usedActive;

                // Worked case: 0.15 is needed, bottle A has 0.1 free and bottle B has 0.5. A gives
                // 100 ml and leaves 0.05, B gives 50 ml, and the remaining ml is 0.
                decimal available = item.GetAvailableVolume() - alreadyUsed;
                if (available <= 0)
                    continue;

                decimal needed = Math.Min(available, remainingVolume);

                int takeMl = (int)Math.Truncate(needed * 1000m);
                if (takeMl > 0)
                {
                    allocations.Add((item.ExciseStamp, item.Ean, takeMl));
                    remainingVolume -= needed;
                    if (inMemoryUsedLiters != null)
                        inMemoryUsedLiters[item.ExciseStamp] = alreadyUsed + needed;
                }
            }

            // Leftover liters are rounded up to whole ml, so 0.0004 liters reports 1 ml still
            // needed.
            int remainingMl = remainingVolume > 0 ? (int)Math.Ceiling(remainingVolume * 1000m) : 0;

            return (allocations, remainingMl);
        }

        /// <summary>
        /// Reverses UTM sales one product at a time by sending a refund document with the negated
        /// volume and a zero sum. It returns the products whose reversal was not accepted or threw.
        /// A null or empty input returns an empty list.
        /// </summary>
        public List<StrongAlcoholProduct> RollbackUtmSentProducts(List<StrongAlcoholProduct> sentProducts, ChequeTaskData chequeTaskData)
        {
            if (sentProducts == null || !sentProducts.Any())
                return new List<StrongAlcoholProduct>();

            var failedRollbacks = new List<StrongAlcoholProduct>();

            foreach (var sentProduct in sentProducts)
            {
                try
                {
                    var rollbackProduct = new StrongAlcoholProduct(
                        sentProduct.ProductId,
                        sentProduct.MenuItemId,
                        sentProduct.ExciseStamp,
                        sentProduct.Ean,
                        -(sentProduct.Volume ?? 0),
                        0m
                    );

                    // With a single product sent, a non-empty sentProducts means UTM accepted the
                    // reversal. A rejected reversal also goes through the error handling of
                    // GetSentToUtmStrongAlcoholProducts, including its local updates and
                    // notifications.
                    var rollbackSent = GetSentToUtmStrongAlcoholProducts(
                        new List<StrongAlcoholProduct> { rollbackProduct },
                        chequeTaskData,
                        isRefund: true
                    ).sentProducts;

                    if (rollbackSent.Any())
                    {
                        deps.Log.Value.Info($"UTM rollback succeeded for stamp {sentProduct.ExciseStamp}");
                    }
                    else
                    {
                        deps.Log.Value.Error($"UTM rollback FAILED for stamp {sentProduct.ExciseStamp}: keeping local state as sold for consistency");
                        failedRollbacks.Add(sentProduct);
                    }
                }
                catch (Exception ex)
                {
                    deps.Log.Value.Error($"Exception during UTM rollback for stamp {sentProduct.ExciseStamp}: " + ex.Message, ex);
                    failedRollbacks.Add(sentProduct);
                }
            }

            return failedRollbacks;
        }
    }
}
