/*
 * Opens bottles of strong alcohol for pour-by-the-glass sale, tracks their excise stamps, and
 * reports stamp statuses to the EGAIS queue and the UTM gateway. An operator flow runs from
 * IsAddedProductForBottling through EAN entry, product choice, volume input and a stamp-scanning
 * loop, then stores the bottle locally and queues an Opened status. Sale-time code reads fiscal
 * register data, sends each bottle to UTM one at a time, writes sold volumes off locally and
 * queues close events. Status changes are found by comparing a snapshot of local open-for-bottling
 * rows taken before an update with the rows read afterwards. Rows are flagged as sent to the
 * server only after the queue call returns, so SendAllUnsentExciseStampsStatusToServer can later
 * pick up whatever was left unflagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal sealed class StrongAlcoholOperations : IStrongAlcoholOperations
    {
        /// <summary>
        /// Every dependency is resolved from ContainerService through Lazy, so nothing is resolved
        /// until its Value is first read; the class holds no other mutable state.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        private readonly Lazy<IBarcodeHelper> barcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
        private readonly Lazy<Core.LocalConfigs.IConfigService> configService = new Lazy<Core.LocalConfigs.IConfigService>(() => ContainerService.Instance.Resolve<Core.LocalConfigs.IConfigService>());
        private readonly Lazy<IUtmExchangeManager> utmExchangeManager = new Lazy<IUtmExchangeManager>(() => ContainerService.Instance.Resolve<IUtmExchangeManager>());
        private readonly Lazy<IWindowsShower> windowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
        /// <summary>
        /// Maximum number of status records passed to one AddEgaisMarkStatusIntoQueue call in
        /// SendToServer.
        /// </summary>
        private const int SendToServerBatchSize = 100;

        /// <summary>
        /// Returns true only when a bottle was stored locally; every cancel or validation failure
        /// shows or logs its reason and returns false. When productId is given, the product chooser
        /// is skipped and productName is used as passed.
        /// </summary>
        public bool IsAddedProductForBottling(IViewManager viewManager, Guid? productId, string productName, bool? isCocktailVolume)
        {
            log.Value.Info($"Pressed \"{UIResources.OpenForBottling}\".");

            var config = configService.Value.GetConfig();
            var configErrors = config.GetStrongAlcoholConfigErrors();
            // Config errors stop the flow before any dialog opens, so the operator never scans a
            // stamp that could not be stored.
            if (configErrors.Any())
            {
                viewManager.ShowErrorPopup(string.Join("\n", configErrors), null);
                return false;
            }

            var ean = GetEnteredEan(viewManager);
            // Only the blank or invalid EAN case stops here; a null from a cancelled or skipped
            // scan continues, and GetSelectedProductByEan then opens the chooser without a barcode
            // preselection.
            if (ean == string.Empty) return false;

            if (!productId.HasValue)
            {
                // The chooser supplies both the id and the display name, overriding whatever
                // productName was passed in.
                var product = GetSelectedProductByEan(viewManager, ean);
                if (product == null) return false;

                productId = product.ProductId;
                productName = product.Name;
            }

            var dialogResult = viewManager.ShowInputDialog(string.Format(UIResources.EnterStrongAlcoholVolume, productName),
                Brarovo.Front.Api.Data.View.InputDialogTypes.NumberKeyboard, 0);
            // Отмена ввода
            if (dialogResult == null) return false;
            // A non-numeric dialog result or a volume of zero or less is rejected; only a positive
            // millilitre count goes on.
            if (!(dialogResult is Brarovo.Front.Api.Data.View.NumberInputDialogResult result) || result.Number <= 0)
            {
                log.Value.Info("Could not get volume!");
                viewManager.ShowErrorPopup(
                    string.Format(UIResources.CouldNotGetVolume, productName), null
                );
                return false;
            }

            log.Value.Info($"Entered volume: {result.Number}");

            // Null means the operator cancelled scanning or finished without any stamps, so
            // nothing is stored.
            var exciseStamps = GetScannedExciseStamps(productName, result.Number, isCocktailVolume, viewManager);
            if (exciseStamps == null) return false;
            var addedDate = DateTime.Now;
            // The volume entered in millilitres is cast to decimal before dividing, giving litres:
            // 500 becomes 0.5, where integer division would give 0.
            openForBottlingDbOperations.Value.AddOpenForBottling(productId.GetValueOrDefault(), productName, exciseStamps,
                ean, addedDate, (decimal) result.Number / 1000);
            
            // Every stamp of this bottle gets the same FSRAR id, the Opened status and the same
            // timestamp that was stored locally.
            var exciseStampsData = exciseStamps
                .Select(x => (x, config.FsrarId, ExciseStatus.Opened, addedDate)).ToList();
            try
            {
                log.Value.Info($"Sending to server excise stamps status {ExciseStatus.Opened} data");
                PluginContext.Operations.AddEgaisMarkStatusIntoQueue(exciseStampsData);
                log.Value.Info(
                    $"Successfully sent to server excise stamps status data, updating local db:{Environment.NewLine}{string.Join(Environment.NewLine, exciseStamps)}");
                // Runs only after the queue call returned, so a failed send leaves the stamps
                // unflagged for SendAllUnsentExciseStampsStatusToServer.
                openForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(exciseStamps, true);
                log.Value.Info("Successfully updated local db");
            }
            catch (Exception e)
            {
                // A send failure does not undo the local bottling; the operator gets a
                // notification and the method still reports success.
                log.Value.Error("Error while AddOpenedExciseStampsDataIntoQueue.", e);
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                    UIResources.CouldNotSendExciseStatusData);
            }

            log.Value.Info(
                $"New product added for bottling - name: [{productName}], volume(ml): [{result.Number}], excise stamps count of: [{exciseStamps.Count}]");

            // The message that includes a stamp count is chosen only when more than one stamp was
            // scanned for this bottle.
            var successMessage = exciseStamps.Count > 1
                ? string.Format(UIResources.ProductSuccessfullyPoppedForBottlingWithMarksCount, productName, result.Number,
                    exciseStamps.Count)
                : string.Format(UIResources.ProductSuccessfullyPoppedForBottling, productName, result.Number);

            viewManager.ShowOkPopup(UIResources.Message, successMessage, null);

            return true;
        }

        /// <summary>
        /// Loops until the operator finishes or cancels, collecting distinct validated stamps;
        /// returns null on cancel, and also on finish when nothing was scanned. Each rejected stamp
        /// shows an error and re-prompts rather than ending the loop.
        /// </summary>
        private List<string> GetScannedExciseStamps(string productName, int millis, bool? isCocktail, IViewManager viewManager)
        {
            var exciseStamps = new List<string>();

            // The running count exciseStamps.Count is passed into the prompt title, so the
            // operator sees how many stamps are already collected.
            while (true)
            {
                string exciseStamp = null;
                try
                {
                    exciseStamp = GetEnteredExciseStamp(viewManager, productName, millis, exciseStamps.Count,
                        isCocktail, true);
                    // Null comes from a cancelled dialog. With stamps already collected, answering
                    // No to the confirmation re-prompts instead of discarding them.
                    if (exciseStamp == null)
                    {
                        // Отмена сканирования акцизной марки
                        if (exciseStamps.Any() &&
                            !viewManager.ShowYesNoPopup(UIResources.Confirmation,
                                UIResources.ConfirmationCancelOpenForBottlingOperation))
                            continue;

                        log.Value.Info("Excise stamps scan operation cancelled!");
                        return null;
                    }

                    // An empty string comes from blank input, which acts as the finish signal.
                    if (exciseStamp == string.Empty)
                    {
                        // Окончание сканирования акцизной марки
                        if (!exciseStamps.Any())
                            return null;

                        break;
                    }

                    // Duplicates within this bottle are rejected here; stamps opened for an
                    // earlier bottle are rejected inside GetEnteredExciseStamp because it is
                    // called with checkOpenedDate true.
                    if (exciseStamps.Contains(exciseStamp))
                    {
                        viewManager.ShowErrorPopup(UIResources.ExciseStampAlreadyScanned, null);
                        continue;
                    }
                    
                    // Config is read again on every pass, so changes to the check flags take
                    // effect for the next scanned stamp.
                    var config = configService.Value.GetConfig();
                    
                    // The return value of this front-side check is not used; an EgaisDataException
                    // raised during the checks is reported by the catch below and the stamp is not
                    // added.
                    if(config.IsCheckExciseStampActivityInFront)
                        PluginContext.Operations.ExistsEgaisMarkInfo(new List<string> { exciseStamp }, config.FsrarId);

                    if (config.IsCheckExciseStampActivityInUtm)
                    {
                        // Only a UtmExceptionResult rejects the stamp; any other result type
                        // leaves result null and the stamp is accepted.
                        var result = utmExchangeManager.Value.CheckExciseStampsAvailability(new[] { exciseStamp }) as UtmExceptionResult;
                        if (result != null)
                        {
                            viewManager.ShowOkPopup(
                                UIResources.ExciseStampTestNotPassed,
                                result.Error, UIResources.Close);
                            continue;
                        }
                    }
                    
                    // Reached only after the duplicate check and every enabled availability check
                    // have passed.
                    exciseStamps.Add(exciseStamp);
                }
                catch (OperationCanceledException)
                {
                    // Eaten
                }
                catch (EgaisDataException eEx)
                {
                    // The two causes are appended into one message: an unknown stamp and a stamp
                    // with empty volume can both be reported in the same popup.
                    var errorMessage = string.Empty;
                    if (eEx.ExciseStamps != null && eEx.ExciseStamps.Any())
                    {
                        log.Value.Error("Could not open for bottling excise stamp which is not found in braratroFront: " + exciseStamp);
                        errorMessage = UIResources.ExciseStampInFrontNotFound;    
                    }
                    
                    if (eEx.ExciseStampsEmptyVolumes != null && eEx.ExciseStampsEmptyVolumes.Any())
                    {
                        log.Value.Error("Could not open for bottling excise stamp where excise stamp volume is 0 in braratroFront: " + exciseStamp);
                        errorMessage = string.Join(Environment.NewLine, errorMessage, UIResources.EmptyExciseStampInFront);
                    }
                    
                    viewManager.ShowErrorPopup(errorMessage, null);
                }
                catch (AggregateException ex)
                {
                    log.Value.Error(ex.Message, ex);
                    // Shows the inner exception's message, and null if there is none.
                    viewManager.ShowErrorPopup(ex.InnerException?.Message, null);
                }
                catch (Exception ex)
                {
                    log.Value.Error("CheckExciseStampsAvailability", ex);
                    viewManager.ShowErrorPopup(ex.ExceptionMessages(), null);
                }
            }

            return exciseStamps;
        }

        /// <summary>
        /// Builds the chooser list from strong-alcohol menu item infos and preselects the product
        /// linked to the scanned barcode when one is found, otherwise the first entry. Returns null
        /// when the list could not be built or the chooser gave no result.
        /// </summary>
        public StrongAlcoholProductForBottling GetSelectedProductByEan(IViewManager viewManager, string ean)
        {
            Brarovo.Front.Api.Data.Assortment.IProduct frontProduct = null;

            // Null or empty EAN skips the front lookup, so frontProduct stays null and no
            // barcode-based preselection happens.
            if (!string.IsNullOrEmpty(ean))
            {
                frontProduct = PluginContext.Operations.GetProductByBarcode(ean, false);
                log.Value.Info("By entered ean: " + ean + " received from front " +
                               (frontProduct == null ? "nothing!" : $"product id: {frontProduct.Id}, name: {frontProduct.Name}"));
            }

            var strongAlcoholProducts = openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos();
            var products = GetOpenForBottlingData(viewManager, strongAlcoholProducts.ToList());

            // GetOpenForBottlingData has already shown the error popup when it returns null.
            if (products == null) return null;
            
            // The front product is matched by menu item id; a null frontProduct compares against a
            // null id.
            var strongAlcoholByFrontProduct =
                strongAlcoholProducts.FirstOrDefault(x => x.MenuItemId == frontProduct?.Id);

            // With tech-card cocktails enabled, a product not found among strong-alcohol items is
            // also looked up among cocktail liquor items.
            if (configService.Value.GetConfig().IsCocktailsByTechCard && strongAlcoholByFrontProduct == null)
            {
                var cocktailLiquorProducts = openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos();
                strongAlcoholByFrontProduct =
                    cocktailLiquorProducts.FirstOrDefault(x => x.MenuItemId == frontProduct?.Id);
            }
            
            // The chooser lists raw products, so the match goes through RawProductId rather than
            // the menu item id.
            var initiallySelectedProduct =
                products.FirstOrDefault(x => x.ProductId == strongAlcoholByFrontProduct?.RawProductId);

            var productSelectionViewModel =
                new ChooserViewModel<StrongAlcoholProductForBottling>(UIResources.SelectProduct,
                    products, i => i.Name, initiallySelectedProduct ?? products.FirstOrDefault());

            // Show is expected to block until the chooser closes, since Result is read right after
            // it.
            windowsShower.Value.Show(productSelectionViewModel);

            return (StrongAlcoholProductForBottling) productSelectionViewModel.Result;
        }

        /// <summary>
        /// Three outcomes: null when the dialog returned nothing, string.Empty after an error popup
        /// for blank or invalid input, or the valid EAN. Callers treat only string.Empty as a hard
        /// stop.
        /// </summary>
        public string GetEnteredEan(IViewManager viewManager)
        {
            var ean = GetEnteredCode(viewManager, UIResources.ScanEan, null, UIResources.Skip);
            if (ean == null)
                return null;

            log.Value.Info("Entered EAN: " + ean);

            // Only spaces are trimmed, so input of "   " becomes empty and is rejected as blank
            // before the validity check.
            if (ean.Trim(' ') == string.Empty)
            {
                viewManager.ShowErrorPopup(UIResources.EanCannotBeEmpty, null);
                return string.Empty;
            }

            if (barcodeHelper.Value.IsEanValid(ean))
                return ean;

            log.Value.Info($"Ean: {ean} with length: {ean.Length} is not valid!");
            viewManager.ShowErrorPopup(UIResources.EanIsInvalid, null);
            return string.Empty;
        }

        /// <summary>
        /// Returns the choosable raw products sorted by name, or null after showing every collected
        /// error in one popup. Config errors and an empty product list are reported together.
        /// </summary>
        public List<StrongAlcoholProductForBottling> GetOpenForBottlingData(IViewManager viewManager,
            IList<IMenuItemProductInfoEntityItem> menuItemProductInfoEntityItems)
        {
            var errors = configService.Value.GetConfig().GetStrongAlcoholConfigErrors();

            // Only items that pass IsProduct and have IsUse set are offered.
            var products = menuItemProductInfoEntityItems.Where(i => i.IsProduct() && i.IsUse)
                .OrderBy(i => i.RawProductName)
                .ToList();

            var config = configService.Value.GetConfig();
            var allProducts = menuItemProductInfoEntityItems.ToList();
            // Cocktail liquor items are added to the reference list passed to the dish filter, so
            // that filter also sees items configured for cocktails.
            allProducts.AddRange(openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos());

            if (!config.IsShowProductsWithoutDishes)
            {
                products = products.FilterOnlyProductsWithoutDishes(allProducts).ToList();
            }

            // Adding to the list returned by GetStrongAlcoholConfigErrors merges this error with
            // any config errors into the single popup below.
            if (!products.Any())
                errors.Add(UIResources.StrongAlcoholProductsNotConfiguredError);

            if (errors.Any())
            {
                viewManager.ShowErrorPopup(string.Join("\n", errors), null);
                return null;
            }

            return products
                .Select(i => new StrongAlcoholProductForBottling(i.RawProductId, i.RawProductName, i.Volume))
                .ToList();
        }

        /// <summary>
        /// Shared scanner/keyboard prompt that returns typed text or a scanned barcode as a string,
        /// or null when the dialog returns nothing. Any other result type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetEnteredCode(IViewManager viewManager, string title, string okBtnText = null, string cancelBtnText = null)
        {
            var dialogResult = viewManager.ShowExtendedKeyboardDialog(title, String.Empty,
                true, int.MaxValue, false, false, false, true, okBtnText, cancelBtnText);

            if (dialogResult == null)
                return null;

            switch (dialogResult)
            {
                case Brarovo.Front.Api.Data.View.StringInputDialogResult stringInputDialogResult:
                    return stringInputDialogResult.Result;
                case Brarovo.Front.Api.Data.View.BarcodeInputDialogResult barcodeDialogResult:
                    return barcodeDialogResult.Barcode;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Queues a cocktail volume event for the given stamps with the current user and FSRAR id,
        /// then logs each entry. Every EgaisDataException is logged and rethrown; other exceptions
        /// propagate unlogged.
        /// </summary>
        public void AddCocktailVolumesIntoQueue(List<(string ExciseStamp, int? Volume)> strongAlcoholProducts,
            IRestaurantSection restaurantSection, DateTime chequeDateTime)
        {
            // The user is resolved from the current session credentials, unlike
            // ProcessVolumesIntoClosed, which uses the default credentials.
            var user = PluginContext.Operations.GetUser(PluginContext.Operations.GetCredentials());
            var fsrarId = configService.Value.GetConfig().FsrarId;

            try
            {
                PluginContext.Operations.AddEgaisMarkEventForCocktailsVolume(strongAlcoholProducts,
                    fsrarId, chequeDateTime, user, restaurantSection);

                log.Value.Info($"Successfully added volumes into cocktails.");
                foreach (var product in strongAlcoholProducts)
                {
                    log.Value.Info($"Excise stamp: {product.ExciseStamp}, volume: {product.Volume}, fsrarId: {fsrarId}, " +
                                   $"chequeDate: {chequeDateTime}, user: {user.Name}, section: {restaurantSection?.Name}");
                }
            }
            catch (EgaisDataException eEx)
            {
                // Missing stamps are only logged here and do not stop the rethrow below, which
                // still happens.
                if (eEx.ExciseStamps != null && eEx.ExciseStamps.Any())
                {
                    log.Value.Error("Excise stamps not found while processing AddEgaisMarkEventForCocktailsVolume.");
                }
                
                // An empty-volume error is rethrown at once, skipping the generic log line below.
                if (eEx.ExciseStampsEmptyVolumes != null && eEx.ExciseStampsEmptyVolumes.Any())
                {
                    log.Value.Error("Excise stamps volume is 0 in braratroFront while processing AddEgaisMarkEventForCocktailsVolume.");
                    throw;
                }
                
                // Prefers the inner exception's message when it has one, falling back to the
                // exception's own message.
                log.Value.Error("Error while processing AddEgaisMarkEventForCocktailsVolume: " + 
                                (string.IsNullOrEmpty(eEx.InnerException?.Message) ? eEx.Message : eEx.InnerException.Message), eEx);
                throw;
            }
 
        }

        /// <summary>
        /// Prompts for one excise stamp and returns null on cancel, string.Empty for blank input,
        /// or a stamp that passed format validation and, if checkOpenedDate is set, has no stored
        /// opened date. Rejections show a popup and throw OperationCanceledException, which callers
        /// catch in order to re-prompt.
        /// </summary>
        public string GetEnteredExciseStamp(IViewManager viewManager, string productName, int millis,
            int exciseStampsCount, bool? isCocktail, bool checkOpenedDate = false)
        {
            // With a product name, the title also shows the bottle volume in millilitres and how
            // many stamps have been scanned so far.
            var scanExciseStampTitle = string.IsNullOrEmpty(productName)
                ? UIResources.ScanExciseStamp
                : string.Format(UIResources.ScanExciseStampForProduct, productName, millis, exciseStampsCount);

            // Only the OK button text is set to Finish; no cancel button text is passed.
            var exciseStamp = GetEnteredCode(viewManager, scanExciseStampTitle, UIResources.Finish);
            if (exciseStamp == null)
                return null;

            if (exciseStamp.Trim(' ') == string.Empty)
                return string.Empty;

            log.Value.Info("Entered excise stamp: " + exciseStamp);

            if (!barcodeHelper.Value.IsExciseStampValid(exciseStamp))
            {
                log.Value.Info($"Excise stamp: {exciseStamp} with length: {exciseStamp.Length} not valid!");
                
                viewManager.ShowErrorPopup(string.IsNullOrEmpty(productName) ? UIResources.ExciseStampIsInvalid :
                    string.Format(UIResources.ExciseStampIsInvalidForProduct, productName), null);
                
                // The exception exists to signal rejection to the loop in GetScannedExciseStamps,
                // which swallows it; the user already saw the popup.
                throw new OperationCanceledException();
            }

            if (!checkOpenedDate)
                return exciseStamp;

            // A non-null date means this stamp is already stored as opened for bottling, so it
            // cannot be opened again.
            var oldOpenedDate = openForBottlingDbOperations.Value.GetExciseStampOpenedDate(null,
                exciseStamp, isCocktail);

            if (oldOpenedDate == null)
                return exciseStamp;

            log.Value.Info($"Excise stamp: {exciseStamp} already exists {oldOpenedDate}!");
            
            viewManager.ShowErrorPopup(string.Format(UIResources.ExciseStampAlreadyOpenedForBottling, oldOpenedDate), null);
            
            throw new OperationCanceledException();
        }

        /// <summary>
        /// Gets cheque, session and serial numbers from a real fiscal register for the UTM
        /// document. Returns false only when the post result is an error; every other problem
        /// throws OperationCanceledException with a message naming the device.
        /// </summary>
        public bool TryGetCashRegisterData(ICashRegisterInfo device, PostResult result, out int chequeNumber,
            out int sessionNumber, out string deviceNumber, out int? sessionStatus)
        {
            // Virtual registers are rejected here with a message, before TryGetDataFromDevice
            // would quietly return false for them.
            if (device.IsVirtual)
                throw new OperationCanceledException(
                    string.Format(UIResources.VirtualFiscalError, device.Name));

            if (!TryGetDataFromDevice(device, result, out chequeNumber, out sessionNumber, out deviceNumber,
                out sessionStatus))
                return false;

            // A session status of 2 is reported to the operator as SessionExpired.
            if (sessionStatus == 2)
                throw new OperationCanceledException(
                    string.Format(UIResources.SessionExpired, device.Name));

            // The zero and empty checks below run in order, so the first missing value decides
            // which message is shown.
            log.Value.Info($"Retrieved cheque number: {chequeNumber}, device number: {deviceNumber}, shift: {sessionNumber}");

            // Checking retrieved information about cheque number and shift number
            if (chequeNumber == 0)
                throw new OperationCanceledException(
                    string.Format(UIResources.CouldNotGetFiscalChequeNumber, device.Name));

            if (sessionNumber == 0)
                throw new OperationCanceledException(
                    string.Format(UIResources.CouldNotGetFiscalSessionNumber, device.Name));

            if (string.IsNullOrEmpty(deviceNumber))
                throw new OperationCanceledException(
                    string.Format(UIResources.CouldNotGetFiscalSerialNumber, device.Name));

            return true;
        }

        /// <summary>
        /// Reads four register status fields and copies them into the out parameters. Returns false
        /// without querying the device for an error result or a virtual device; a null status still
        /// returns true with zeros, which TryGetCashRegisterData then rejects.
        /// </summary>
        public bool TryGetDataFromDevice(ICashRegisterInfo device, PostResult result, out int chequeNumber,
            out int sessionNumber, out string deviceNumber, out int? sessionStatus)
        {
            // Out parameters are assigned up front so every early return leaves them at zero,
            // empty or null.
            chequeNumber = 0;
            sessionNumber = 0;
            deviceNumber = string.Empty;
            sessionStatus = null;

            if (result is ErrorResult || device.IsVirtual)
                return false;

            var cashRegisterInfoFields = new List<CashRegisterStatusField>
            {
                CashRegisterStatusField.OfdDocumentNumber,
                CashRegisterStatusField.SessionNumber,
                CashRegisterStatusField.SerialNumber,
                CashRegisterStatusField.SessionStatus
            };

            var cashRegisterStatus = PluginContext.Operations.GetCashRegisterStatus(device,
                cashRegisterInfoFields, PluginContext.Operations.GetDefaultCredentials());

            chequeNumber = cashRegisterStatus?.OfdDocumentNumber ?? 0;
            sessionNumber = cashRegisterStatus?.SessionNumber ?? 0;
            // The serial number from the device info wins, and the one read from the register
            // status is only a fallback.
            deviceNumber = device.SerialNumber ?? cashRegisterStatus?.SerialNumber;
            sessionStatus = cashRegisterStatus?.SessionStatus;

            return true;
        }

        /// <returns>Фактически отправленные бутылки в УТМ</returns>
        public (List<StrongAlcoholProduct>, Dictionary<(string ExciseStamp, Guid MenuItemId, Guid ProductId), string> 
            FailedExciseStampsWithProductNames) GetSentToUtmStrongAlcoholProducts(List<StrongAlcoholProduct> strongAlcoholProducts, ChequeTaskData chequeTaskData, bool isRefund)
        {
            // Products confirmed by UTM, in input order.
            var sent = new List<StrongAlcoholProduct>();
            // Bottles that failed or were held back, keyed by stamp, menu item and product, mapped
            // to the product name for the caller's messages.
            var needTrySend = new Dictionary<(string ExciseStamp, Guid MenuItemId, Guid ProductId), string>();

            foreach (var unsentProduct in strongAlcoholProducts)
            {
                // An identical stamp, menu item and product key already marked as failed is
                // skipped without another send.
                if(needTrySend.ContainsKey((unsentProduct.ExciseStamp, unsentProduct.MenuItemId, unsentProduct.ProductId)))
                    continue;
                
                // Once any bottle with a stamp has failed, every later line with the same stamp is
                // held back unsent. For example, two lines with stamp S where the first comes back
                // missing in UTM: the second is added here without a gateway call.
                if (needTrySend.Any(x => x.Key.ExciseStamp == unsentProduct.ExciseStamp))
                {
                    var prodName = PluginContext.Operations.TryGetProductById(unsentProduct.MenuItemId)?.Name;
                    needTrySend.Add((unsentProduct.ExciseStamp, unsentProduct.MenuItemId, unsentProduct.ProductId), prodName);
                    continue;
                }
                    
                // Each bottle is sent as its own document, synchronously, so one rejected stamp
                // does not fail the others.
                var result = utmExchangeManager.Value.SendUtmDocument(chequeTaskData,
                    isRefund, new[] { unsentProduct }).ConfigureAwait(false).GetAwaiter().GetResult();

                switch (result)
                {
                    // Only a UtmOkResult counts as sent; a result of any other type is neither
                    // sent nor recorded as failed.
                    case UtmOkResult successResult:
                        log.Value.Info("Sent Utm document responded SUCCESS: " + successResult.Sign);
                        sent.Add(unsentProduct);
                        break;
                    case UtmExceptionResult exceptionResult:
                        var name = PluginContext.Operations.TryGetProductById(unsentProduct.MenuItemId)?.Name;
                        var errorMessage = (string.IsNullOrEmpty(name) ? "" : UIResources.ProductName + ": " + name + ", ") +
                                           string.Format(UIResources.UTMResponse, exceptionResult.Error);
                        log.Value.Error(errorMessage);

                        // Local rows for this stamp are read before the availability and volume
                        // updates below, so SendExciseStatusDataToServer can compare them with the
                        // updated rows.
                        var sent2 = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                            .Where(x => x.ExciseStamp == unsentProduct.ExciseStamp).ToList();

                        if (exceptionResult.MissingExciseStamps.Any())
                        {
                            log.Value.Info("Missing excise stamps in UTM, " +
                                           string.Join(", ", exceptionResult.MissingExciseStamps));
                            needTrySend.Add((unsentProduct.ExciseStamp, unsentProduct.MenuItemId, unsentProduct.ProductId), name);
                            // Marks the stamps as unavailable in UTM locally;
                            // SendExciseStatusDataToServer with NotFound then queues only stamps
                            // whose flag changed from active to inactive.
                            openForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInUtm(
                                exceptionResult.MissingExciseStamps, false);
                            
                            SendExciseStatusDataToServer(sent2, DateTime.Now, ExciseStatus.NotFound);
                        }

                        if (exceptionResult.VolumeCorrectionStamps.ContainsKey(unsentProduct.ExciseStamp))
                        {
                            log.Value.Info("Actual volume stamps error in UTM, " +
                                           string.Join(", ", exceptionResult.VolumeCorrectionStamps.First()));
                            needTrySend.Add((unsentProduct.ExciseStamp, unsentProduct.MenuItemId, unsentProduct.ProductId), name);
                            var availableVolume =
                                exceptionResult.VolumeCorrectionStamps[unsentProduct.ExciseStamp];
                            // The stored volume is replaced by the volume UTM reports as still
                            // available.
                            openForBottlingDbOperations.Value.ChangeExciseStampVolume(
                                unsentProduct.ExciseStamp, availableVolume);

                            // NoVolume is queued only when the corrected volume is exactly zero; a
                            // smaller non-zero volume only updates the local row.
                            if (availableVolume == decimal.Zero)
                                SendExciseStatusDataToServer(sent2, DateTime.Now,
                                    ExciseStatus.NoVolume);
                        }
                        else if (!exceptionResult.MissingExciseStamps.Any())
                        {
                            // Any gateway error other than a volume correction for this stamp
                            // or a missing stamp aborts the whole batch.
                            throw new OperationCanceledException(errorMessage);
                        }

                        // Reached for missing-stamp and volume-correction errors, which are
                        // reported without stopping the loop over the remaining products.
                        PluginContext.Operations.AddErrorMessage(errorMessage, UIResources.NotificationStrongAlcoholPluginName);
                        break;
                }
            }

            return (sent, needTrySend);
        }

        /// <summary>
        /// Called after a sale or refund: writes the sold volumes off locally, queues status
        /// changes, and adds close events for the sold volumes.
        /// </summary>
        public void ProcessVolumesIntoClosed(List<StrongAlcoholProduct> strongAlcoholProducts,
            ChequeTaskData chequeTaskData, bool isRefund)
        {
            // Snapshot of the local rows for these stamps taken before the write-off, later used
            // as the before state for status comparison.
            var openedProducts = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                .Where(x => strongAlcoholProducts.Any(y => y.ExciseStamp == x.ExciseStamp)).ToList();
            
            // Расчет объёма в литрах у проданных бутылок
            var sentOrders = strongAlcoholProducts
                .Select(x => (x.ExciseStamp, (decimal) x.Volume.GetValueOrDefault() / 1000))
                .ToList();

            // Запись в локальной БД, что бутылки не доступны для продажи
            openForBottlingDbOperations.Value.BlockStrongAlcoholClosedOrderVolumes(sentOrders,
                chequeTaskData.ChequeDateTime);
            // Logged after the local write-off, which is done before any server call.
            log
                .Value.Info("Clear portion volumes are successfully written off locally in plugin.");

            // A missing EAN becomes an empty string and a missing sum becomes 0; the log line
            // below reads the stamp, volume and sum from positions 3, 2 and 5 of this tuple.
            var products = strongAlcoholProducts
                .Select(x => (x.ProductId, x.Volume, x.ExciseStamp, x.Ean ?? string.Empty, x.Sum.GetValueOrDefault()))
                .ToList();
            // The user comes from the default credentials, not from the current session.
            var fsRarId = configService.Value.GetConfig().FsrarId;
            var user = PluginContext.Operations.GetUser(PluginContext.Operations.GetDefaultCredentials());

            // Refunds are checked for stamps whose volume became available again, and sales for
            // stamps that ran out; only stamps whose state actually changed are queued.
            SendExciseStatusDataToServer(openedProducts, chequeTaskData.ChequeDateTime,
                isRefund ? ExciseStatus.Opened : ExciseStatus.NoVolume);
            PluginContext.Operations.AddEventToProcessProductDatasIntoClosed(products, fsRarId,
                chequeTaskData.ChequeDateTime, user, chequeTaskData.DeviceNumber,
                chequeTaskData.SessionNumber.ToString(), chequeTaskData.ChequeNumber.ToString());

            products.ForEach(x => log.Value.Info(
                $"Added egais mark event into closed volume, exciseStamp: {x.Item3}, fsrar: {fsRarId}, chequeDate: {chequeTaskData.ChequeDateTime}, deviceNumber: {chequeTaskData.DeviceNumber}, volume: {x.Item2}, user: {user.Name}, sale price: {x.Item5}"));
        }

        /// <summary>
        /// Queues a status for every local row not yet flagged as sent, then flags each batch. Any
        /// failure is logged and shown as a notification instead of being thrown.
        /// </summary>
        public void SendAllUnsentExciseStampsStatusToServer()
        {
            try
            {
                log.Value.Info("Started SendAllUnsentExciseStampsToServer method. Preparing data to send.");

                var config = configService.Value.GetConfig();
                if (string.IsNullOrEmpty(config.FsrarId))
                {
                    log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");
                    PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                        UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
                    return;
                }

                // Only rows not flagged as sent are considered.
                var opened = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                    .Where(x => !x.IsSentToServer);
                if (!opened.Any())
                {
                    log.Value.Info("Open for bottling products not found, nothing to send to server.");
                    return;
                }

                // A row inactive in either UTM or the front gets NotFound, taking precedence over
                // the other two statuses.
                var unsentNotActiveBottlings = opened
                    .Where(x => !x.IsActiveInUtm || !x.IsActiveInFront)
                    .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.NotFound,
                    !x.LastOperationDate.HasValue ? DateTime.Now : x.LastOperationDate.Value)).ToList();

                // NoVolume applies only to rows not already classed as NotFound, and those without
                // available volume.
                var unsentNoVolumeBottlings = opened
                    .Where(x => !unsentNotActiveBottlings.Any(y => y.Item1 == x.ExciseStamp) && !x.ContainsAvailableVolume())
                    .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.NoVolume,
                        !x.LastOperationDate.HasValue ? DateTime.Now : x.LastOperationDate.Value)).ToList();

                // Every remaining row gets Opened, so each unsent stamp lands in exactly one of
                // the three groups.
                var unsentOpenedBottlings = opened
                    .Where(x => !unsentNotActiveBottlings.Any(y => y.Item1 == x.ExciseStamp) && !unsentNoVolumeBottlings.Any(y => y.Item1 == x.ExciseStamp))
                    .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.Opened,
                        !x.LastOperationDate.HasValue ? DateTime.Now : x.LastOperationDate.Value)).ToList();

                // Groups are sent in the order Opened, NotFound, NoVolume; if a send throws,
                // groups and batches already queued stay flagged while later ones stay unsent.
                if (unsentOpenedBottlings.Any())
                {
                    log.Value.Info($"Sending to server exciseStamps Opened status data: {Environment.NewLine}"
                        + string.Join(Environment.NewLine, unsentOpenedBottlings.Select(x => x.ExciseStamp)));
                    SendToServer(unsentOpenedBottlings);
                }

                if (unsentNotActiveBottlings.Any())
                {
                    log.Value.Info($"Sending to server exciseStamps NotFound status data: {Environment.NewLine}"
                        + string.Join(Environment.NewLine, unsentNotActiveBottlings.Select(x => x.ExciseStamp)));
                    SendToServer(unsentNotActiveBottlings);
                }

                if (unsentNoVolumeBottlings.Any())
                {
                    log.Value.Info($"Sending to server exciseStamps NoVolume status data: {Environment.NewLine}"
                        + string.Join(Environment.NewLine, unsentNoVolumeBottlings.Select(x => x.ExciseStamp)));
                    SendToServer(unsentNoVolumeBottlings);
                }
            }
            catch (Exception e)
            {
                log.Value.Error("Error while SendAllUnsentExciseStampsToServer.", e);
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                    UIResources.CouldNotSendExciseStatusData);
            }
        }

        /// <summary>
        /// Queues the records in slices of SendToServerBatchSize and flags each slice's stamps as
        /// sent right after its queue call. For 250 records the slices are 0–99, 100–199 and
        /// 200–249.
        /// </summary>
        private void SendToServer(List<(string, string, ExciseStatus, DateTime)> data)
        {
            var totalCount = data.Count;
            var from = 0;

            while (from < totalCount)
            {
                // The last slice is shortened to what is left: with 250 records and from at 200,
                // the size is min(100, 50) = 50.
                var batchSize = Math.Min(SendToServerBatchSize, totalCount - from);
                var batchData = data.GetRange(from, batchSize);
                log.Value.Info($"Sending batch: {batchSize}");
                
                PluginContext.Operations.AddEgaisMarkStatusIntoQueue(batchData);
                log.Value.Info("Successfully sent to server excise stamps status data, updating local db");

                var exciseStamps = new List<string>(batchSize);
                for (var i = 0; i < batchSize; i++)
                {
                    exciseStamps.Add(batchData[i].Item1);
                }
                
                // Flagging happens per slice, so an exception from a later slice leaves earlier
                // slices marked as sent.
                openForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(exciseStamps, true);
                log.Value.Info("Successfully updated local db");

                // Advancing by the full batch size ends the loop after the short last slice, since
                // from then reaches or passes totalCount.
                from += SendToServerBatchSize;
            }
        }

        /// <summary>
        /// Queues the given status only for stamps whose state changed between the before snapshot
        /// and the current local rows. A missing FSRAR id, no rows, no changed stamps or any
        /// exception ends it without throwing.
        /// </summary>
        public void SendExciseStatusDataToServer(IList<IOpenForBottlingEntityItem> beforeUpdateOpenForBottlings, DateTime statusDTime, ExciseStatus status)
        {
            try
            {
                log.Value.Info("Started SendExciseStatusDataToServer method. Preparing data to send.");
                var config = configService.Value.GetConfig();
                if (string.IsNullOrEmpty(config.FsrarId))
                {
                    log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");
                    PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                        UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
                    return;
                }

                var opened = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
                if (!opened.Any())
                {
                    log.Value.Info("Open for bottling products not found, nothing to send to server.");
                    return;
                }

                // A default timestamp is replaced by the current time.
                if (statusDTime == default || statusDTime == DateTime.MinValue)
                {
                    statusDTime = DateTime.Now;
                }

                var list = new List<(string, string, ExciseStatus, DateTime)>();
                switch (status)
                {
                    // Opened means a stamp that had no available volume before now has some, as
                    // after a refund.
                    case ExciseStatus.Opened:
                        list = opened
                            .Where(x => beforeUpdateOpenForBottlings.Any(y => y.ExciseStamp == x.ExciseStamp 
                                && !y.ContainsAvailableVolume() && x.ContainsAvailableVolume()))
                            .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.Opened, statusDTime))
                            .ToList();
                        break;
                    // NoVolume means a stamp that had available volume before has none now.
                    case ExciseStatus.NoVolume:
                        list = opened
                            .Where(x => beforeUpdateOpenForBottlings.Any(y => y.ExciseStamp == x.ExciseStamp 
                                && !x.ContainsAvailableVolume() && y.ContainsAvailableVolume()))
                            .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.NoVolume, statusDTime))
                            .ToList();
                        break;
                    // NotFound means a stamp that was active in UTM before is now marked inactive.
                    case ExciseStatus.NotFound:
                        list = opened
                            .Where(x => beforeUpdateOpenForBottlings.Any(y => y.ExciseStamp == x.ExciseStamp 
                                && y.IsActiveInUtm && !x.IsActiveInUtm))
                            .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.NotFound, statusDTime))
                            .ToList();
                        break;
                }

                // Any status outside the three cases leaves the list empty and returns here.
                if (!list.Any())
                {
                    log.Value.Info("No unsent excise stamps found to send to server.");
                    return;
                }
                
                log.Value.Info($"Sending to server excise stamps status {status} data");
                
                PluginContext.Operations.AddEgaisMarkStatusIntoQueue(list);
                log.Value.Info(
                    $"Successfully sent to server excise stamps status data");
                
                // Only stamps actually queued are flagged as sent, and only after the queue call
                // returned.
                openForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(list.Select(x => x.Item1).ToList(), true);
                log.Value.Info("Successfully updated local db");
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown, so callers such as
                // GetSentToUtmStrongAlcoholProducts go on with their next product.
                log.Value.Error("Error while SendExciseStatusDataToServer.", e);
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                    UIResources.CouldNotSendExciseStatusData);
            }
        }
    }
}
