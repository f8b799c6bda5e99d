/*
 * Drives a window that counts what is left in open strong-alcohol bottles and writes the rest off
 * as cocktail volume. A scanned code goes through ProcessCode: an EAN or an excise stamp is
 * resolved to a product id, with prompts for the other code or for a manual choice when that
 * fails, and the successful paths lead to ChooseProduct, which checks open orders and asks for a
 * bottle count. The user then enters a volume for each bottle in BottleVolumes, and Approve passes
 * their millilitre sum to Inventarise. Inventarise subtracts that sum and the volume held by open
 * orders from the available volume, spreads the rest over the oldest bottles, queues cocktail
 * events, blocks the volumes locally and reports stamps that became empty. The fields scannedEan,
 * scannedExciseStamp and SelectedProduct carry state between popup callbacks, and PopupContent
 * holds one dialog at a time, which callbacks replace or clear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Exceptions;
using Command = Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common.Command;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    /// <summary>
    /// Each user step shows a popup whose callback starts the next step, so the work runs as a
    /// chain of callbacks rather than one sequential method; every cancel path goes back to the
    /// scan field through RefocusScan or ResetScanAndFocus.
    /// </summary>
    public sealed class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
    {
        public override string Title { get; set; } = UIResources.Inventarisation;

        public InventarisationViewModel()
        {
            log.Value.Info("Pressed '" + UIResources.Inventarisation + "'");

            // The scanner is bound to ScannedCode, and this command handles the text once a scan
            // is complete.
            ScannedCodeCommand = new Command(ProcessCode);
            ChooseProductCommand = new Command(() =>
            {
                log.Value.Info("Pressed '" + UIResources.ChooseProduct + "'");
                ChooseProduct();
            });
            ClearCommand = new Command(Clear);
            CloseCommand = new Command(Close);
            ApproveCommand = new Command(Approve);
            // The command parameter is cast directly to IInventariseBottleVolume, so the view must
            // pass the bottle row it is bound to; a null parameter is ignored later by
            // ChangeProductVolume.
            ChangeProductVolumeCommand = new CommandParameter(param =>
                ChangeProductVolume((IInventariseBottleVolume) param));

            // BottleVolumes must exist before RefocusScan and before any command runs, because
            // ProcessCode and Close read it.
            BottleVolumes = new ObservableCollection<IInventariseBottleVolume>();
            // ScannedCode starts as null, so this call sets it to an empty string and toggles
            // FocusScan, which gives the scan field focus as soon as the window opens.
            RefocusScan();
        }

        #region Properties

        /// <summary>
        /// Like the other property setters below, this returns early when the value is unchanged,
        /// so bindings are notified only on a real change; RefocusScan depends on this and always
        /// chooses a value that differs from the current one.
        /// </summary>
        public string ScannedCode
        {
            get => scannedCode;
            set
            {
                if (scannedCode == value)
                    return;

                scannedCode = value;
                RaisePropertyChanged(nameof(ScannedCode));
            }
        }
        public bool FocusScan
        {
            get => focusScan;
            set
            {
                if (focusScan == value)
                    return;

                focusScan = value;
                RaisePropertyChanged(nameof(FocusScan));
            }
        }
        /// <summary>
        /// Holds the millilitre total of all entered bottle volumes, with an unset volume counted
        /// as zero; ResetBottlesCount and Clear recompute it.
        /// </summary>
        public int BottleVolumesSum
        {
            get => bottleVolumesSum;
            set
            {
                if (bottleVolumesSum == value)
                    return;

                bottleVolumesSum = value;
                RaisePropertyChanged(nameof(BottleVolumesSum));
            }
        }
        public string OperationMessage
        {
            get => operationMessage;
            set
            {
                if (operationMessage == value)
                    return;

                operationMessage = value;
                RaisePropertyChanged(nameof(OperationMessage));
            }
        }
        /// <summary>
        /// Holds the product id and its display name; the Tuple compares by value, so setting an
        /// equal pair raises no notification. Approve does nothing while this is null.
        /// </summary>
        public Tuple<Guid, string> SelectedProduct
        {
            get => selectedProduct;
            set
            {
                if (Equals(selectedProduct, value))
                    return;

                selectedProduct = value;
                RaisePropertyChanged(nameof(SelectedProduct));
            }
        }
        #endregion

        public ICommand ScannedCodeCommand { get; }
        public ICommand ChooseProductCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand ChangeProductVolumeCommand { get; }
        public ICommand ApproveCommand { get; }

        public ObservableCollection<IInventariseBottleVolume> BottleVolumes { get; }

        /// <summary>
        /// Each service is resolved from the container on first use and the same instance is then
        /// reused for the life of the view model.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log =
            new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        private readonly Lazy<IBarcodeHelper> barcodeHelper =
            new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());

        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations =
            new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());

        private readonly Lazy<IConfigService> configService =
            new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

        private readonly Lazy<IStrongAlcoholDataOperations> strongAlcoholDataOperations =
            new Lazy<IStrongAlcoholDataOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholDataOperations>());

        /// <summary>
        /// Supplies the millilitre volume that open orders already need for a product; Inventarise
        /// subtracts it before writing anything off.
        /// </summary>
        private readonly AlcoholVolumeChecker volumeChecker = new AlcoholVolumeChecker();

        private string scannedCode;
        private bool focusScan;
        private int bottleVolumesSum;
        private string operationMessage;
        private Tuple<Guid, string> selectedProduct;
        /// <summary>
        /// Remembers the EAN across popup callbacks, because GetProductIdByEan reads this field and
        /// takes no argument.
        /// </summary>
        private string scannedEan;
        /// <summary>
        /// Holds the excise stamp that ProcessExciseStamp is resolving; cancel paths and
        /// ResetScanAndFocus set it back to null.
        /// </summary>
        private string scannedExciseStamp;

        /// <summary>
        /// Routes one scan. After the guards below, a valid EAN is tried first and an excise stamp
        /// second, and a code that is neither is dropped by refocusing the scan field.
        /// </summary>
        private void ProcessCode()
        {
            if (scannedCode == null)
            {
                log.Value.Info("Received null in scanned code");
                RefocusScan();
                return;
            }

            // While an OK or Yes/No message is open, a further scan would replace the dialog the
            // user has to answer, so it is logged and ignored.
            if (PopupContent is YesNoMessageViewModel || PopupContent is OkMessageViewModel)
            {
                log.Value.Warn("Scanned code extra times: " + scannedCode);
                RefocusScan();
                return;
            }

            // Once bottles are listed, the user is entering volumes for the product already
            // chosen, so a new scan must not start another product lookup.
            if (BottleVolumes.Any())
            {
                log.Value.Info("Scanned code: " + scannedCode + ", when required to enter bottle volumes. Skipped!");
                RefocusScan();
                return;
            }

            log.Value.Info("Scanned: " + scannedCode);

            if (barcodeHelper.Value.IsEanValid(scannedCode))
            {
                // The EAN is stored before the lookup because GetProductIdByEan reads the field;
                // it stays stored so that a stamp scanned next can still fall back to it.
                scannedEan = scannedCode;
                log.Value.Info("Scanned ean: " + scannedCode);
                var productId = GetProductIdByEan();
                // When no product matches the EAN, the user is asked for the excise stamp; when
                // one matches, the chooser opens with that product selected.
                if (productId == Guid.Empty)
                {
                    log.Value.Info("Scanned string is ean");
                    EnterExciseStamp();
                }
                else
                {
                    ChooseProduct(productId);
                }

                return;
            }

            // IsValidExciseStamp shows its own error popup for text that is not blank and fails
            // validation, and this method then falls through to RefocusScan.
            if (IsValidExciseStamp(scannedCode))
            {
                log.Value.Info("Scanned string is excise stamp");
                ProceedExciseStamp(scannedCode);
                return;
            }

            RefocusScan();
        }

        /// <summary>
        /// Checks a stamp and starts product resolution. Any exception from the optional remote
        /// check or from the resolution below shows an error popup through HandleError instead of
        /// leaving the handler.
        /// </summary>
        private void ProceedExciseStamp(string exciseStamp)
        {
            try
            {
                var config = configService.Value.GetConfig();

                // The remote existence check runs only when the config flag is on; with the flag
                // off, the stamp goes straight to the local lookup.
                if (config.IsCheckExciseStampActivityInFront)
                {
                    PluginContext.Operations.ExistsEgaisMarkInfo(new[] {exciseStamp}, config.FsrarId);
                }

                ProcessScannedExciseStamp(exciseStamp);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>
        /// Shows a generic or stamp-specific error text. The OK action closes the popup when the
        /// earlier content is the main view, and otherwise goes back to the earlier popup; both
        /// branches refocus the scan field.
        /// </summary>
        private void HandleError(Exception e)
        {
            log.Value.Error("Error while InventariseLeftovers button: " + e.Message);
            PopupContent = new OkMessageViewModel(UIResources.Error, GetErrorMessage(e), () =>
            {
                if (IsPreviousMainContent())
                {
                    PopupContent = null;
                }
                else
                {
                    GoToPreviousContent();
                }
                RefocusScan();
            });
        }

        /// <summary>
        /// The stamp-related exception chooses the message in a fixed order: a non-empty
        /// ExciseStamps list wins over a non-empty ExciseStampsEmptyVolumes list, and any other
        /// exception, or one with both lists empty or null, keeps the generic message.
        /// </summary>
        private string GetErrorMessage(Exception e)
        {
            var errorMessage = UIResources.ErrorInExecutingStrongAlcoholOperation;
            if (e is EgaisDataException egaisDataException)
            {
                if (egaisDataException.ExciseStamps != null && egaisDataException.ExciseStamps.Any())
                {
                    errorMessage = UIResources.ExciseStampInFrontNotFound;
                }
                else if (egaisDataException.ExciseStampsEmptyVolumes != null &&
                         egaisDataException.ExciseStampsEmptyVolumes.Any())
                {
                    errorMessage = UIResources.EmptyExciseStampInFront;
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// Sets scannedExciseStamp before the call because ProcessExciseStamp reads the field and
        /// takes no argument.
        /// </summary>
        private void ProcessScannedExciseStamp(string exciseStamp)
        {
            log.Value.Info("Scanned exciseStamp: " + exciseStamp);
            scannedExciseStamp = exciseStamp;
            ProcessExciseStamp();
        }

        /// <summary>
        /// Whitespace-only input returns false without a popup, so a blank scan is ignored
        /// silently; only text that is not blank and fails validation shows an error. Trim(' ')
        /// removes spaces only, so tabs or newlines count as content.
        /// </summary>
        private bool IsValidExciseStamp(string exciseStamp)
        {
            if (exciseStamp.Trim(' ') == String.Empty)
            {
                return false;
            }
             
            log.Value.Info("Entered excise stamp: " + exciseStamp);
            if (barcodeHelper.Value.IsExciseStampValid(exciseStamp))
            {
                return true;
            }

            log.Value.Info($"Excise stamp: {exciseStamp} with length: {exciseStamp.Length} not valid!");
            // The OK action goes back to the earlier content. This lets the stamp prompt of
            // EnterExciseStamp reappear when it called this method.
            PopupContent = new OkMessageViewModel(UIResources.Error, UIResources.ExciseStampIsInvalid, () =>
            {
                GoToPreviousContent();
                RefocusScan();
            });

            return false;
        }
        /// <summary>
        /// Asks for an excise stamp after an EAN matched no product. In the scan popup's callback,
        /// null means cancel, which also forgets the EAN; blank input means the user chose manual
        /// selection; any other text is validated and then processed.
        /// </summary>
        private void EnterExciseStamp()
        {
            PopupContent = new ScanViewModel(UIResources.ProductByEanNotFound,
            UIResources.ScanExciseStampToFindProduct, exciseStamp =>
            {
                if (exciseStamp == null)
                {
                    PopupContent = null;
                    scannedEan = null;
                    RefocusScan();
                }
                else if (exciseStamp.Trim(' ') == String.Empty)
                {
                    log.Value.Info("Selected to choose product manually!");
                    ChooseProduct();
                }
                else
                {
                    log.Value.Info("Scanned: " + exciseStamp);
                    
                    // IsValidExciseStamp has already shown an error popup when it returns false,
                    // so only the scan field is refocused here.
                    if (!IsValidExciseStamp(exciseStamp))
                    {
                        RefocusScan();
                        return;
                    }
                    
                    // ProceedExciseStamp catches its own exceptions, so this handler only receives
                    // what escapes from outside that method.
                    try
                    {
                        log.Value.Info("Scanned string is excise stamp");
                        ProceedExciseStamp(exciseStamp);
                    }
                    catch (Exception e)
                    {
                        HandleError(e);
                    }
                }
            }, true, UIResources.ChooseProduct);
        }

        /// <summary>
        /// Resolves scannedExciseStamp to a product. A stamp with a recorded opening date that also
        /// appears in the local open-for-bottling list resolves directly; otherwise the code falls
        /// back to the EAN.
        /// </summary>
        private void ProcessExciseStamp()
        {
            // The lookup is skipped when no opening date exists for the stamp, because a bottle
            // never opened cannot be in the open-for-bottling list.
            var openForBottling = openForBottlingDbOperations.Value.GetExciseStampOpenedDate(null, scannedExciseStamp);
            if (openForBottling != null)
            {
                var productOpenForBottling = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                    .FirstOrDefault(x => x.ExciseStamp == scannedExciseStamp);

                if (productOpenForBottling != null)
                {
                    log.Value.Info($"Found product id: {productOpenForBottling.ProductId}, by exciseStamp in OpenForBottling.");
                    ChooseProduct(productOpenForBottling.ProductId);
                    return;
                }
            }

            var productPackages = new List<(Guid ProductId, int ValumeMl)>();
            Config config;
            try
            {
                config = configService.Value.GetConfig();
                if (productPackages.Any())
                {
                    log.Value.Info("Received product packages by exciseStamp: " + scannedExciseStamp +
                                   ", fsrarId: " + config.FsrarId + ", productPackage: " + 
                                   string.Join(", ", productPackages.Select(x => $"{x.ProductId}, {x.ValumeMl} ml")));
                }
            }
            catch (EgaisDataException egaisDataException)
            {
                log.Value.Error(egaisDataException.Message);
            }

            // With no product found for the stamp, a stored EAN is tried next; without an EAN, the
            // user is asked to scan one, and that prompt ends in manual selection or cancellation.
            if (!productPackages.Any())
            {
                if (!string.IsNullOrEmpty(scannedEan))
                {
                    var productId = GetProductIdByEan();
                    if (productId != default)
                    {
                        ChooseProduct(productId);
                    }
                    else
                    {
                        // Both the EAN and the stamp failed here, so the user can pick the product
                        // by hand or cancel; cancel clears both stored codes so that the next scan
                        // starts fresh.
                        PopupContent = new YesNoMessageViewModel(UIResources.ProductNotFound,
                            UIResources.SelectManuallyProduct, yes =>
                            {
                                if (!yes)
                                {
                                    log.Value.Info("Selected '" + UIResources.Cancel + "'!");

                                    scannedExciseStamp = null;
                                    scannedEan = null;
                                    PopupContent = null;
                                    RefocusScan();
                                    return;
                                }
                                
                                log.Value.Info("Selected to choose product manually!");
                                ChooseProduct();
                            }, UIResources.ChooseProduct, UIResources.Cancel, false, true, false);
                    }
                }
                else
                {
                    log.Value.Info("Product not found by excise stamp: " + scannedExciseStamp + 
                                   Environment.NewLine + "Asked to enter EAN");
                    EnterEan();
                }

                return;
            }
    
            var localConfig = configService.Value.GetConfig();
            var productIds = productPackages.Select(x => x.ProductId).Distinct().ToList();
            log.Value.Info("Received productIds by exciseStamp: " + scannedExciseStamp + ", fsrarId: " +
                           localConfig.FsrarId + ", productIds: " + string.Join(", ", productIds));

            if (productIds.Count == 0)
            {
                ChooseProduct(productIds.Single());
                return;
            }

            var menuItems = openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos().ToList();
            if (localConfig.IsCocktailsByTechCard)
            {
                menuItems.AddRange(openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos());
            }

            var strongAlcoholProductList = productPackages.Select(x => new StrongAlcoholProductForBottling(x.ProductId,
                menuItems.FirstOrDefault(y => y.MenuItemId == x.ProductId)?.RawProductName, x.ValumeMl)).ToList();
            PopupContent = new ChooserViewModel<StrongAlcoholProductForBottling>(UIResources.ChooseProduct,
                strongAlcoholProductList, i => i.Name ?? "", strongAlcoholProductList.FirstOrDefault(),
                chosenStrongAlcoholProduct =>
                {
                    if (chosenStrongAlcoholProduct == null)
                    {
                        scannedEan = null;
                        scannedExciseStamp = null;
                        SelectedProduct = null;
                        PopupContent = null;
                        RefocusScan();

                        return;
                    }

                    SelectedProduct =
                        new Tuple<Guid, string>(chosenStrongAlcoholProduct.ProductId, chosenStrongAlcoholProduct.Name);
                    log.Value.Info("Selected package product: '" + chosenStrongAlcoholProduct.Name + "'");
                    ChooseProduct(SelectedProduct.Item1);
                });
        }

        /// <summary>
        /// Asks for an EAN after an excise stamp matched no product. In the callback, null cancels
        /// and forgets the stamp, blank input opens manual selection, and other text is stored as
        /// scannedEan before it is validated, because GetProductIdByEan reads that field.
        /// </summary>
        public void EnterEan()
        {
            PopupContent = new ScanViewModel(UIResources.ProductByExciseStampNotFound,
                UIResources.ScanEanToFindProduct, ean =>
                {
                    if (ean == null)
                    {
                        PopupContent = null;
                        scannedExciseStamp = null;
                        RefocusScan();
                    }
                    else if (ean.Trim(' ') == String.Empty)
                    {
                        log.Value.Info("Selected to choose product manually!");
                        ChooseProduct();
                    }
                    else
                    {
                        log.Value.Info("Entered EAN: " + ean);
                        scannedEan = ean;
                        if (barcodeHelper.Value.IsEanValid(ean))
                        {
                            var productId = GetProductIdByEan();
                            // A valid EAN that matches no product gives the same choice between
                            // manual selection and cancel as the stamp path; a matched product
                            // opens the chooser with that product selected.
                            if (productId == default)
                            {
                                PopupContent = new YesNoMessageViewModel(UIResources.ProductNotFound,
                                    UIResources.SelectManuallyProduct, yes =>
                                    {
                                        if (!yes)
                                        {
                                            log.Value.Info("Selected '" + UIResources.Cancel + "'!");

                                            scannedExciseStamp = null;
                                            scannedEan = null;
                                            PopupContent = null;
                                            RefocusScan();
                                            return;
                                        }
                                
                                        log.Value.Info("Selected to choose product manually!");
                                        ChooseProduct();
                                    }, UIResources.ChooseProduct, UIResources.Cancel, false, true, false);
                            }
                            else
                            {
                                ChooseProduct(productId);
                            }
                        }
                        else
                        {
                            log.Value.Info($"Ean: {ean} with length: {ean.Length} is not valid!");
                            // For an invalid EAN, the OK action goes back to the scan prompt and
                            // clears the stored EAN, so that a later lookup cannot use a value
                            // that failed validation.
                            PopupContent = new OkMessageViewModel(UIResources.Error, UIResources.EanIsInvalid, () =>
                            {
                                GoToPreviousContent();
                                scannedEan = null;
                                RefocusScan();
                            });
                        }
                    }
                }, true, UIResources.ChooseProduct);
        }

        /// <summary>
        /// Returns Guid.Empty both when no EAN is stored and when the front finds no product for
        /// it. Callers test for either Guid.Empty or default, which are the same value.
        /// </summary>
        public Guid GetProductIdByEan()
        {
            if (string.IsNullOrEmpty(scannedEan))
            {
                return Guid.Empty;
            }

            var product = PluginContext.Operations.GetProductByBarcode(scannedEan);
            log.Value.Info("By entered ean: " + scannedEan + " received from front " + (product == null
                ? "nothing!"
                : $"product id: {product.Id}, name: {product.Name}"));

            if (product == null)
            {
                return Guid.Empty;
            }

            return product.Id;
        }

        /// <summary>
        /// Opens the product chooser with productId selected, or with the first entry when
        /// productId is default or not in the list. After a choice, three checks run in order: the
        /// product must have available volume, it must not be in a blocking open order, and the
        /// bottle count must be valid. Only then are the bottle rows created.
        /// </summary>
        private void ChooseProduct(Guid productId = default)
        {
            // The out list of products with unknown stamps is not used here; the chooser lists
            // only the returned open-for-bottling data.
            var openForBottlingDatas =
                ViewModelOperations.GetOpenForBottlingData(out var unknownExciseStampsProducts);
            PopupContent = new ChooserViewModel<StrongAlcoholProductForBottling>(
                UIResources.SelectProduct, openForBottlingDatas, i => i.Name,
                productId == default
                    ? openForBottlingDatas.FirstOrDefault()
                    : openForBottlingDatas.FirstOrDefault(x => x.ProductId == productId),
                chosenProduct =>
                {
                    try
                    {
                        if (chosenProduct == null)
                        {
                            log.Value.Info("Pressed '" + UIResources.Cancel + "'");

                            scannedExciseStamp = null;
                            scannedEan = null;
                            PopupContent = null;
                            RefocusScan();
                            return;
                        }

                        // Only bottles that have volume left and are active in the front count. If
                        // none belongs to the chosen product, the error popup returns to the
                        // chooser through GoToPreviousContent.
                        var openForBottlings = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                            .Where(x => x.ContainsAvailableVolume() && x.IsActiveInFront).ToList();
                        if (openForBottlings.All(x => x.ProductId != chosenProduct.ProductId))
                        {
                            log.Value.Error("No available volume found for product: " + chosenProduct.Name);
                            PopupContent = new OkMessageViewModel(UIResources.Error,
                                string.Format(UIResources.NoVolumeForProductFound, chosenProduct.Name),
                                GoToPreviousContent);
                            return;
                        }

                        // Collects every menu item made from the chosen product, including
                        // cocktail liquor items when tech-card cocktails are on, so that orders
                        // selling the product in any form are found below.
                        var strongAlcoholItems = openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos()
                            .Where(x => x.RawProductId == chosenProduct.ProductId).ToList();
                        if (configService.Value.GetConfig().IsCocktailsByTechCard)
                        {
                            var cocktailsLiquorItems = openForBottlingDbOperations.Value
                                .GetCocktailLiquorMenuItemProductInfos()
                                .Where(x => x.RawProductId == chosenProduct.ProductId).ToList();
                            strongAlcoholItems.AddRange(cocktailsLiquorItems);
                        }

                        // An order blocks inventarisation when its status is New and it has a
                        // non-deleted product item sold through one of those menu items.
                        var openOrders = PluginContext.Operations.GetOrders(false, true)
                            .Where(x => x.Status == OrderStatus.New)
                            .Where(x => x.Items.OfType<IOrderProductItem>().Any(
                                y => !y.Deleted && strongAlcoholItems.Any(z => z.MenuItemId == y.Product.Id)))
                            .ToList();

                        // Banquet orders whose reserve exists and has a status other than Started
                        // are exempt. For example, with three blocking orders of which one is such
                        // a banquet, the counts differ (3 against 1), and the popup lists the
                        // numbers of the other two orders.
                        var notReservedOrders = openOrders
                            .Where(x =>
                                x.IsBanquetOrder && x.ReserveId.HasValue &&
                                PluginContext.Operations.GetReserveById(x.ReserveId.Value).Status
                                    != ReserveStatus.Started)
                            .ToList();
                        if (openOrders.Any() && openOrders.Count != notReservedOrders.Count)
                        {
                            PopupContent = new OkMessageViewModel(UIResources.Error,
                                string.Format(
                                    UIResources.CannotProceedWhenStrongAlcoholInOpenedOrders,
                                    string.Join(", ", openOrders.Except(notReservedOrders).Select(x => x.Number))),
                                () => { PopupContent = null; });
                            return;
                        }

                        // The numpad starts at 0. The range check allows 1 to 100; for a count of
                        // 3 it appends rows named with the Bottle prefix and the numbers 1 to 3,
                        // then stores the product so that Approve can use it.
                        PopupContent = new NumpadViewModel(bottleCount =>
                        {
                            if (bottleCount != null)
                            {
                                log.Value.Info($"Entered bottle count: {bottleCount}");
                                if (bottleCount > 100 || bottleCount == 0)
                                {
                                    PopupContent = new OkMessageViewModel(UIResources.Error,
                                        string.Format(UIResources.BottleCountMustBeBetween, 1, 100), GoToPreviousContent);
                                }
                                else
                                {
                                    for (int i = 0; i < bottleCount; i++)
                                    {
                                        BottleVolumes.Add(new InventariseBottleVolume{BottleName = $"{UIResources.Bottle} {i + 1}"});
                                    }

                                    log.Value.Info($"Showed bottles: {bottleCount}");
                                    SelectedProduct = new Tuple<Guid, string>(chosenProduct.ProductId, chosenProduct.Name);
                                    OperationMessage = string.Format(UIResources.BottleCount, bottleCount);
                                }
                            }
                            else
                            {
                                log.Value.Info("Pressed cancel");
                            }

                            // This runs on success, on an out-of-range count and on cancel. It
                            // therefore also clears the error popup that was just set for an
                            // out-of-range count.
                            ResetScanAndFocus();
                        }, false, 0, UIResources.EnterBottleCount, chosenProduct.Name);
                    }
                    catch (Exception e)
                    {
                        HandleError(e);
                    }
                });
        }

        /// <summary>
        /// Numbers the rows again from 1 in list order after a removal, so the names stay without
        /// gaps: removing row 2 of 3 renames the old row 3 to 2.
        /// </summary>
        private void RebuildBottles()
        {
            log.Value.Info($"Rebuilt bottles count to: {BottleVolumes.Count}");
            
            for (int i = 0; i < BottleVolumes.Count; i++)
            {
                BottleVolumes[i].BottleName = $"{UIResources.Bottle} {i + 1}";
            }
        }

        /// <summary>
        /// Works in the unit of GetAvailableVolume, which the log calls liters, and takes
        /// enteredVolume in millilitres. The amount to write off is the available volume, minus the
        /// volume open orders need, minus the counted volume; that amount is taken from the oldest
        /// bottles first.
        /// </summary>
        private void Inventarise(decimal enteredVolume, Tuple<Guid, string> product)
        {
            // Refreshes the active-in-front flags of the product's stamps first, because the
            // bottle query below keeps only active bottles.
            strongAlcoholDataOperations.Value.ActualizeIsActiveInFrontExciseStamps(new []{ product.Item1 });
            
            log.Value.Info(string.Format("Volume for inventarisation: {0}, for product {1}", enteredVolume, product.Item2));

            // Ordering by OpeningDate makes the write-off drain the earliest opened bottles first.
            var bottles = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                .Where(x => x.ProductId == product.Item1 && x.IsActiveInFront && x.ContainsAvailableVolume())
                .OrderBy(x => x.OpeningDate)
                .ToList();

            if (!bottles.Any())
            {
                log.Value.Error("No available volume found for product: " + product.Item2);
                PopupContent = new OkMessageViewModel(UIResources.Error,
                    string.Format(UIResources.NoVolumeForProductFound, product.Item2), GoToPreviousContent);
                return;
            }

            var totalVolume = bottles.Sum(x => x.GetAvailableVolume());

            // The checker returns millilitres, and dividing by 1000 as a decimal gives liters. For
            // example, 200 ml in open orders becomes 0.2.
            var requiredVolume = (decimal) volumeChecker.GetRequiredVolumeByProductId(product.Item1) / 1000;
            var effectiveVolume = totalVolume - requiredVolume;
            log.Value.Info($"Available volume: {totalVolume} liters, volume in open orders: {requiredVolume} liters, effective available volume: {effectiveVolume} liters");

            // When open orders need all of the available volume, nothing is written off and the OK
            // action runs Close.
            if (effectiveVolume <= 0)
            {
                log.Value.Info($"Effective available volume is {effectiveVolume} liters (all reserved by open orders). Nothing to inventarise.");
                PopupContent = new OkMessageViewModel(
                    null, UIResources.InventarisedSuccessfully, Close);
                return;
            }

            decimal? difference;
            // A counted total of 0 writes off the whole effective volume. The formula below would
            // give the same value; this branch only adds its own log line.
            if (enteredVolume == 0)
            {
                log.Value.Info("Moving all effective available volume into cocktails.");
                difference = effectiveVolume;
            }
            else
            {
                // For example, bottles with 0.5 and 0.7 liters available, 0.2 liters needed by
                // open orders and 600 ml counted give 1.2 - 0.2 - 0.6 = 0.4 liters to write off.
                difference = effectiveVolume - enteredVolume / 1000;
            }

            // A count above the effective balance, or equal to it, leaves nothing to write off, so
            // the window reports success and closes without queuing anything.
            if (difference < 0)
            {
                log.Value.Info($"Entered volume {enteredVolume} ml exceeds the effective available balance ({effectiveVolume * 1000} ml). There is nothing to write off as cocktails.");
                PopupContent = new OkMessageViewModel(
                    null, UIResources.InventarisedSuccessfully, CloseBaseWindowAction);
                return;
            }

            if (difference == 0)
            {
                log.Value.Info($"Entered volume {enteredVolume} ml equals the effective available balance. There is nothing to write off as cocktails.");
                PopupContent = new OkMessageViewModel(
                    null, UIResources.InventarisedSuccessfully, CloseBaseWindowAction);
                return;
            }

            // Fills the oldest bottles in order until the difference reaches zero. Using the
            // example above: the first bottle has 0.5 left, 0.5 - 0.4 is not negative, so (stamp
            // 1, 0.4) is added and the loop stops. With 0 counted, the difference is 1.0: the
            // first bottle gives all of its 0.5, and the second gives the remaining 0.5.
            var cocktailsVolume = new List<(string exciseStamp, decimal volumeMl)>();
            foreach (var bottle in bottles)
            {
                if (difference <= 0)
                {
                    break;
                }

                var availableVolume = bottle.GetAvailableVolume();
                if (availableVolume - difference < 0)
                {
                    difference -= availableVolume;
                    cocktailsVolume.Add((bottle.ExciseStamp, availableVolume));
                }
                else
                {
                    cocktailsVolume.Add((bottle.ExciseStamp, difference.Value));
                    difference = 0;
                }
            }

            // One timestamp is shared by the queued cocktail event, the local block and the status
            // sent to the server, so all of their records carry the same time.
            var now = DateTime.Now;
            
            try
            {
                // Multiplies each amount by 1000 to get whole millilitres for the queue: 0.4
                // becomes 400.
                var tupleList = cocktailsVolume
                    .Select(x => (x.exciseStamp, (int?) (x.volumeMl * 1000))).ToList();
                AddCocktailVolumesIntoQueue(tupleList, null, now);
            }
            catch (EgaisDataException e)
            {
                log.Value.Error(
                    "EgaisDataException caught during inventarisation: " + e.ExceptionMessages());

                var invalidExciseStamps = new List<string>();
                
                if (e.ExciseStamps != null && e.ExciseStamps.Any())
                {
                    cocktailsVolume.RemoveAll(x => e.ExciseStamps.Contains(x.exciseStamp));
                    invalidExciseStamps.AddRange(e.ExciseStamps);
                }

                if (e.ExciseStampsEmptyVolumes != null && e.ExciseStampsEmptyVolumes.Any())
                {
                    cocktailsVolume.RemoveAll(x => e.ExciseStampsEmptyVolumes.Contains(x.exciseStamp));
                    invalidExciseStamps.AddRange(e.ExciseStampsEmptyVolumes);
                }

                if (e.ExciseStampsAlcCodes != null && e.ExciseStampsAlcCodes.Any())
                {
                    cocktailsVolume.RemoveAll(x => e.ExciseStampsAlcCodes.Contains(x.exciseStamp));
                    invalidExciseStamps.AddRange(e.ExciseStampsAlcCodes);
                }

                if (invalidExciseStamps.Any())
                {
                    log.Value.Info("By EgaisDataException setting IsActiveInFront: False for " +
                                   string.Join(", ", invalidExciseStamps));
                    openForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInFront(invalidExciseStamps, false);
                }
            }

            // When every stamp was rejected, nothing is blocked and no popup is set here.
            if (cocktailsVolume.Any())
            {
                InventariseLocalDb(cocktailsVolume, now);
            }
        }

        /// <summary>
        /// The snapshot taken before blocking is needed later: SendExciseStatusDataToServer
        /// compares it with the state after blocking to find the bottles this write-off emptied.
        /// Taking it after the block would find none.
        /// </summary>
        private void InventariseLocalDb(List<(string exciseStamp, decimal volumeMl)> cocktailsVolume, DateTime now)
        {
            var volumesToBlock = cocktailsVolume.Select(x => (x.exciseStamp, x.volumeMl)).ToList();
            var beforeUpdateBottles = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                .Where(x => volumesToBlock.Any(y => y.exciseStamp == x.ExciseStamp)).ToList();

            openForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(volumesToBlock, now);

            SendExciseStatusDataToServer(beforeUpdateBottles, now);

            log.Value.Info($"Inventarised " + string.Join(Environment.NewLine, volumesToBlock.Select(x => $"exciseStamp: {x.exciseStamp}, cocktailVolume: {x.volumeMl}")));
            PopupContent = new OkMessageViewModel(
                null, UIResources.InventarisedSuccessfully, CloseBaseWindowAction);
        }

        /// <summary>
        /// Queues the Inventarised status for each stamp that had volume in the earlier snapshot
        /// and has none now. For example, a bottle with 0.4 left that was blocked for 0.4 is
        /// reported, and one left with 0.1 is not. Any failure is shown as a front error message
        /// and is not thrown.
        /// </summary>
        private void SendExciseStatusDataToServer(IList<IOpenForBottlingEntityItem> beforeUpdateOpenForBottlings, DateTime statusDTime)
        {
            try
            {
                var config = configService.Value.GetConfig();
                // Without an FsrarId the status records cannot be built, so the user gets an error
                // message and nothing is queued.
                if (string.IsNullOrEmpty(config.FsrarId))
                {
                    log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");
                    PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
                    return;
                }

                var depleted = openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();

                if (!depleted.Any())
                {
                    return;
                }

                // Uses the current time as a fallback when no timestamp was passed;
                // DateTime.MinValue and default are the same value.
                if (statusDTime == DateTime.MinValue || statusDTime == default)
                {
                    statusDTime = DateTime.Now;
                }

                var productsMarksStatus = depleted.Where(x =>
                        beforeUpdateOpenForBottlings.Any(y => y.ExciseStamp == x.ExciseStamp &&
                                                              !x.ContainsAvailableVolume() &&
                                                              y.ContainsAvailableVolume()))
                    .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.Inventarised, statusDTime))
                    .ToList();

                if (!productsMarksStatus.Any())
                {
                    log.Value.Info("No unsent excise stamps found to send to server.");
                    return;
                }

                log.Value.Info($"Sending to server excise stamps status {ExciseStatus.Inventarised} data");
                PluginContext.Operations.AddEgaisMarkStatusIntoQueue(productsMarksStatus);
                log.Value.Info("Successfully sent to server excise stamps status data");

                // Stamps are marked as sent only after the queue call returned without an
                // exception, so a failed send leaves them unmarked.
                openForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(
                    productsMarksStatus.Select(x => x.ExciseStamp).ToList(), true);
                log.Value.Info("Successfully updated local db");
            }
            catch (Exception e)
            {
                log.Value.Error("Error while SendExciseStatusDataToServer.", e);
                
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusData);
            }
        }

        /// <summary>
        /// Queues cocktail-volume events for the stamps under the current user and the configured
        /// FsrarId. The restaurant section may be null, as it is when Inventarise calls this. A
        /// stamp-related failure is logged and rethrown, so Inventarise can remove the rejected
        /// stamps.
        /// </summary>
        private void AddCocktailVolumesIntoQueue(List<(string exciseStamp, int? volumeMl)> strongAlcoholProducts, IRestaurantSection restaurantSection, DateTime chequeDateTime)
        {
            var user = PluginContext.Operations.GetUser(PluginContext.Operations.GetCredentials());
            var fsrarId = configService.Value.GetConfig().FsrarId;
            
            try
            {
                PluginContext.Operations.AddEgaisMarkEventForCocktailsVolume(strongAlcoholProducts, fsrarId, chequeDateTime, user, restaurantSection);
                
                log.Value.Info("Successfully added volumes into cocktails.");

                foreach (var (exciseStamp, volume) in strongAlcoholProducts)
                {
                    log.Value.Info($"Excise stamp: {exciseStamp}, volume: {volume}, fsrarId: {fsrarId}, chequeDate: {chequeDateTime}, user: {user.Name}, section: {restaurantSection?.Name}");
                }
            }
            catch (EgaisDataException e) 
            {
                if (e.ExciseStamps != null && e.ExciseStamps.Any())
                {
                    log.Value.Error("Excise stamps not found while processing AddEgaisMarkEventForCocktailsVolume.", e);
                } 
                if (e.ExciseStampsEmptyVolumes != null && e.ExciseStampsEmptyVolumes.Any())
                {
                    log.Value.Error("Excise stamps volume is 0 in braratroFront while processing AddEgaisMarkEventForCocktailsVolume.", e);
                }
                else
                {
                    log.Value.Error("Error while processing AddEgaisMarkEventForCocktailsVolume: " + (string.IsNullOrEmpty(e.InnerException?.Message) ? e.Message : e.InnerException.Message), e);
                }

                throw;
            }
        }

        /// <summary>
        /// Opens a numpad for one bottle row, preset to its current volume or 0. A confirmed value
        /// up to 100000 ml is stored as an int and the totals are recomputed; the numpad's delete
        /// action removes the row, renumbers the rest and recomputes the totals.
        /// </summary>
        private void ChangeProductVolume(IInventariseBottleVolume inventariseBottleVolume)
        {
            if (inventariseBottleVolume == null)
            {
                return;
            }

            log.Value.Info($"Selected to change: {inventariseBottleVolume.BottleName}, {inventariseBottleVolume.Volume.GetValueOrDefault()} ml");
            PopupContent = new NumpadViewModel(volume =>
            {
                var maxVolume = 100000;
                if (volume != null)
                {
                    log.Value.Info($"Entered volume: {volume.GetValueOrDefault()}");

                    // Only the upper limit is checked here. Values above 100000 show an error
                    // popup, and the ResetScanAndFocus call below then closes it.
                    if (volume > maxVolume)
                    {
                        PopupContent = new OkMessageViewModel(UIResources.Error,
                            string.Format(UIResources.VolumeMustBeBetween, 1, maxVolume), GoToPreviousContent);
                    }
                    else
                    {
                        inventariseBottleVolume.Volume = (int) volume.Value;
                        
                        ResetBottlesCount();
                    }
                }
                else
                {
                    log.Value.Info("Pressed cancel");
                }

                ResetScanAndFocus();
            }, false, inventariseBottleVolume.Volume.GetValueOrDefault(), UIResources.EnterBottleLeftOvers,
                inventariseBottleVolume.BottleName, () =>
                {
                    log.Value.Info($"Deleted selected bottle '{inventariseBottleVolume.BottleName}': {inventariseBottleVolume.Volume.GetValueOrDefault()} ml");
                    BottleVolumes.Remove(inventariseBottleVolume);
                    RebuildBottles();
                    ResetBottlesCount();
                    ResetScanAndFocus();
                });
        }
        /// <summary>
        /// Treats an unset bottle volume as 0 in the sum. When the list is empty, the message
        /// changes from the bottle count to the cleared text.
        /// </summary>
        private void ResetBottlesCount()
        {
            BottleVolumesSum = BottleVolumes.Sum(x => x.Volume.GetValueOrDefault());
            OperationMessage = BottleVolumes.Any()
                    ? string.Format(UIResources.BottleCount, BottleVolumes.Count)
                    : UIResources.ClearedBottles;
            log.Value.Info($"Total bottles volumes: {bottleVolumesSum} ml");
        }

        /// <summary>
        /// Clearing needs confirmation. On yes, the rows, the message and the sum are reset;
        /// SelectedProduct is kept, and either answer returns to the scan field.
        /// </summary>
        private void Clear()
        {
            log.Value.Info("Pressed '" + UIResources.Clear + "'");

            PopupContent = new YesNoMessageViewModel(UIResources.Approving, UIResources.ClearBottleVolumes, yes =>
            {
                log.Value.Info("Selected " + (yes ? "yes" : "cancel"));
                if (yes)
                {
                    BottleVolumes.Clear();
                    OperationMessage = UIResources.ClearedBottles;
                    BottleVolumesSum = 0;
                    log.Value.Info("Cleared bottles");
                }

                ResetScanAndFocus();
            }, UIResources.Clear, UIResources.Cancel, false, false, true);
        }

        /// <summary>
        /// Does nothing until a product has been chosen. The total is computed once, before the
        /// dialog opens, and that same value is shown in the question and passed to Inventarise.
        /// </summary>
        private void Approve()
        {
            log.Value.Info("Pressed '" + UIResources.Approve + "'");

            if (SelectedProduct == null)
            {
                RefocusScan();
                return;
            }

            var totalVolume = BottleVolumes.Sum(x => x.Volume.GetValueOrDefault());

            PopupContent = new YesNoMessageViewModel(UIResources.Inventarisation,
                string.Format(UIResources.BottleTotalInventarisation, SelectedProduct.Item2,
                    BottleVolumes.Count, totalVolume), yes =>
                {
                    log.Value.Info("Selected " + (yes ? "yes" : "cancel"));
                    if (yes)
                    {
                        Inventarise(totalVolume, SelectedProduct);
                    }
                    else
                    {
                        ResetScanAndFocus();
                    }
                }, UIResources.Approve, UIResources.Cancel, false, true, false);
        }
        /// <summary>
        /// Asks for confirmation only when bottle rows exist, so that entered volumes are not lost
        /// by accident; with no rows the window closes at once.
        /// </summary>
        private void Close()
        {
            log.Value.Info("Pressed '" + UIResources.Cancel + "'");

            if (BottleVolumes.Any())
            {
                PopupContent = new YesNoMessageViewModel(UIResources.CancelBottleInventarisation,
                    UIResources.CancelEnteredInventarisationVolumes, yes =>
                    {
                        log.Value.Info("Selected " + (yes ? "yes" : "cancel"));
                        if (yes)
                        {
                            CloseBaseWindowAction.Invoke();
                        }
                        else
                        {
                            ResetScanAndFocus();
                        }
                    }, UIResources.Approve, UIResources.Return, false, false, true);
            }
            else
            {
                CloseBaseWindowAction.Invoke();
            }
        }

        /// <summary>
        /// Closes any popup, forgets both scanned codes so that the next scan starts a new lookup,
        /// and returns focus to the scan field.
        /// </summary>
        private void ResetScanAndFocus()
        {
            PopupContent = null;
            scannedEan = null;
            scannedExciseStamp = null;
            RefocusScan();
        }

        /// <summary>
        /// Always sets ScannedCode to a value different from the current one, so the binding is
        /// notified and the scan field is cleared: text becomes null, null becomes an empty string,
        /// and an empty string becomes null.
        /// </summary>
        private void RefocusScan()
        {
            if (!string.IsNullOrEmpty(ScannedCode))
            {
                ScannedCode = null;
            }
            else if (ScannedCode == null)
            {
                ScannedCode = string.Empty;
            }
            else
            {
                ScannedCode = null;
            }

            // Setting false and then true raises two notifications, so the view focuses the scan
            // field again even when FocusScan was already true.
            FocusScan = false;
            FocusScan = true;
        }
    }
}
