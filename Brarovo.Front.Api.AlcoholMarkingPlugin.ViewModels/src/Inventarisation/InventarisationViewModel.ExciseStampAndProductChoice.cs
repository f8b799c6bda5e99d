/*
 * Resolves a scanned excise stamp, or an EAN entered for it, to a strong-alcohol product during
 * inventarisation, then adds a bottle for that product or opens a popup so the user can pick one.
 * ProcessExciseStamp tries sources in order: EGAIS package volumes for the stamp, an already
 * scanned EAN, the stamp's open-for-bottling record, and last a prompt from EnterEan. Every path
 * ends in IsShownEnterBottlesOrSelectProduct, ShowNomenclatureDisabledOrChooseProduct or
 * ChooseProduct, and each of these reads the open-for-bottling data again before acting through
 * PopupContent. The scannedExciseStamp and scannedEan fields carry the scan between steps, and the
 * cancel paths clear them and call ResetScanned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    public sealed partial class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
    {
	    /// <summary>
	    /// Reads scannedExciseStamp and scannedEan, so the scan handler must set them before
	    /// calling this.
	    /// </summary>
	    internal void ProcessExciseStamp()
	    {
	        // The list starts empty, so an EgaisDataException below sends control to the
	        // no-packages branch instead of leaving the method.
	        var packages = new List<(Guid productId, int volume)>();

	        try
	        {
	            var config = deps.ConfigService.Value.GetConfig();
	            // A null lookup result becomes an empty list, so later code never sees a null
	            // packages value.
	            packages = deps.PluginOperations.Value.GetEgaisProductPackageVolumes(scannedExciseStamp, config.FsrarId)?.ToList() ?? new List<(Guid productId, int volume)>();

	            if (packages.Any())
	            {
	                deps.Log.Value.Info($"Received product packages by exciseStamp: {scannedExciseStamp}, fsrarId: {config.FsrarId}, productPackage: {string.Join(", ", packages.Select(x => $"{x.productId}, {x.volume} ml"))}");
	            }
	            else
                    deps.Log.Value.Info("No package received by excise stamp from front");
	        }
	        catch (EgaisDataException ex)
	        {
	            // Only EgaisDataException is caught here. It is logged and then handled like an
	            // empty result; other exceptions propagate to the caller.
	            deps.Log.Value.Error(ex.Message);
	        }

	        if (!packages.Any())
	        {
	            // With no packages, an EAN scanned earlier is tried before the open-for-bottling
	            // records.
	            if (!string.IsNullOrEmpty(scannedEan))
	            {
	                var productIdByEan = GetProductIdByEan(); 
	                if (productIdByEan != default)
	                {
	                    // The EAN's product is passed both as the only scanned id and as the
	                    // product to preselect in the chooser.
	                    ShowNomenclatureDisabledOrChooseProduct(new[] { productIdByEan }, productIdByEan);
	                    return;
                    }

	                // The EAN is known but matches no product, so the user is asked to pick one by
	                // hand. Yes opens ChooseProduct; no clears both scanned values and the popup.
	                PopupContent = new YesNoMessageViewModel(
                        UIResources.ProductNotFound,
                        UIResources.SelectManuallyProduct,
	                    yes =>
	                    {
	                        if (!yes)
	                        {
	                            deps.Log.Value.Info($"Selected '{UIResources.Cancel}'!");
	                            scannedExciseStamp = null;
	                            scannedEan = null;
	                            PopupContent = null;
	                            ResetScanned();
                            }
	                        else
	                        {
	                            deps.Log.Value.Info("Selected to choose product manually!");
	                            ChooseProduct();
                            }
                        },
                        UIResources.ChooseProduct,
                        UIResources.Cancel,
                        noAsDefault: false);

	                return;
	            }

	            // Without an EAN, the stamp is checked against the open-for-bottling records,
	            // which may already link it to a product.
	            var opening = deps.OpenForBottlingDbOperations.Value.GetExciseStampOpenedDate(exciseStamp: scannedExciseStamp);

	            if (opening != null)
	            {
	                // An opening date alone is not enough: the product is looked up by the same
	                // stamp among all open products. If none matches, control falls through to the
	                // EAN prompt.
	                var foundOpeningProduct =
	                    deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
	                        .FirstOrDefault(x => x.ExciseStamp == scannedExciseStamp);
	                if (foundOpeningProduct != null)
	                {
	                    deps.Log.Value.Info($"Found product id: {foundOpeningProduct.ProductId}, by exciseStamp in OpenForBottling.");
	                    IsShownEnterBottlesOrSelectProduct(foundOpeningProduct.ProductId);
	                    return;
	                }
	            }

	            deps.Log.Value.Info($"Product not found by excise stamp: {scannedExciseStamp}{Environment.NewLine}Asked to enter EAN");
	            EnterEan();

	            return;
	        }

	        var currentConfig = deps.ConfigService.Value.GetConfig();
	        // Distinct treats several package volumes of one product as a single product. For
	        // example, packages (A, 500), (A, 700) and (B, 500) give productIds [A, B].
	        var productIds = packages.Select(x => x.productId).Distinct().ToList();

	        deps.Log.Value.Info($"Received productIds by exciseStamp: {scannedExciseStamp}, fsrarId: {currentConfig.FsrarId}, productIds: {string.Join(", ", productIds)}");

            // One product needs no choice and goes straight to adding a bottle.
            if (productIds.Count == 1)
	        {
	            var productId = productIds.Single();
	            deps.Log.Value.Info($"Found package, productId: '{productId}'");
	            IsShownEnterBottlesOrSelectProduct(productId);
            }
	        else
	        {
	            deps.Log.Value.Info($"Found packages, productIds: '{string.Join("', '", productIds)}'");
	            // When the stamp matches several products, only those in the plugin's
	            // open-for-bottling data are offered. A null result becomes an empty list, so
	            // nothing matches.
	            var availableProducts = deps.StrongAlcoholDataOperations.Value.GetOpenForBottlingData(out _)?.ToList() ??
	                                    new List<IStrongAlcoholProductForBottling>();

                // Keeps packages whose product is available, groups them by product, and takes the
                // name from the available data and the volume of the first package in each group.
                // With (A, 500), (A, 700), (B, 500) and only A available, the result is one entry:
                // A at 500 ml.
                var strongAlcoholProductForBottlings = packages
                    .Where(x => availableProducts.Any(y => y.ProductId == x.productId))
                    .GroupBy(x => x.productId)
                    .Select(x => new StrongAlcoholProductForBottling( x.Key, availableProducts.First(y => y.ProductId == x.Key).Name, x.First().volume))
                    .ToList();

	            // Zero or one available product means no chooser is needed.
	            if (strongAlcoholProductForBottlings.Count <= 1)
	            {
	                // SingleOrDefault cannot throw because the count is at most one; an empty list
	                // yields Guid.Empty.
	                var productId = strongAlcoholProductForBottlings.SingleOrDefault()?.ProductId ?? default;

	                deps.Log.Value.Info(productId == default
                        ? "No product of the packages is available in the plugin nomenclature."
	                    : $"Only one product of the packages is available in the plugin nomenclature: '{productId}'");

	                if (productId == default)
	                {
	                    // No scanned product is available, so all scanned ids are passed on with
	                    // nothing preselected.
	                    ShowNomenclatureDisabledOrChooseProduct(productIds);
	                    return;
                    }

	                IsShownEnterBottlesOrSelectProduct(productId);
	            }
	            else
	            {
	                // Two or more available products are offered in a chooser with the first one
	                // preselected. A null name is shown as an empty string.
	                PopupContent = new ChooserViewModel<StrongAlcoholProductForBottling>(
                        UIResources.ChooseProduct,
	                    strongAlcoholProductForBottlings,
	                    i => i.Name ?? "",
	                    strongAlcoholProductForBottlings.FirstOrDefault(),
                        chosenStrongAlcoholProduct =>
	                    {
	                        // A null choice means the chooser was cancelled, so the scan state and
	                        // the selection are cleared.
	                        if (chosenStrongAlcoholProduct == null)
	                        { 
	                            scannedEan = null;
	                            scannedExciseStamp = null;
	                            SelectedProduct = null;
	                            PopupContent = null;
	                            ResetScanned();
	                            return;
	                        }
	                        
                            // SelectedProduct is set before the bottle is added, using the name
                            // from the available data.
                            SelectedProduct = new InventariseProduct
	                        {
	                            Id = chosenStrongAlcoholProduct.ProductId,
	                            Name = chosenStrongAlcoholProduct.Name
	                        };

	                        deps.Log.Value.Info($"Selected package product: '{chosenStrongAlcoholProduct.Name}'");

	                        IsShownEnterBottlesOrSelectProduct(chosenStrongAlcoholProduct.ProductId);
	                    });
	            }
            }
        }

        /// <summary>
        /// Shows a scan popup asking for the product's EAN. The callback returns false only when
        /// the entered EAN fails validation; every other branch returns true, or the result of
        /// IsShownEnterBottlesOrSelectProduct.
        /// </summary>
        public void EnterEan()
        {
            // The shared subscriptions are disposed before the scan popup replaces the current
            // content. The null-conditional call allows for the field being unset.
            subscriptions?.Dispose();

            var scanViewModel = new ScanViewModel(UIResources.ProductByExciseStampNotFound, UIResources.ScanEanToFindProduct,
                ean =>
                {
                    // A null EAN means the scan was cancelled. The stamp is cleared and the popup
                    // closed.
                    if (ean == null)
                    {
                        PopupContent = null;
                        scannedExciseStamp = null;
                        ResetScanned();
                        return true;
                    }

                    // Input that is empty or only spaces (only spaces are trimmed) switches to
                    // choosing the product by hand.
                    if (ean.Trim(' ') == string.Empty)
                    {
                        deps.Log.Value.Info("Selected to choose product manually!");
                        ChooseProduct();
                        return true;
                    }

                    deps.Log.Value.Info("Entered EAN: " + ean);
                    // The EAN is stored before validation because GetProductIdByEan reads the
                    // field. If validation fails, the OK handler below clears it again.
                    scannedEan = ean;
                    if (deps.BarcodeHelper.Value.IsEanValid(ean))
                    {
                        var productId = GetProductIdByEan();
                        if (productId == default)
                        {
                            PopupContent =
                                new YesNoMessageViewModel(
                                    UIResources.ProductNotFound,
                                    UIResources.SelectManuallyProduct,
                                    yes =>
                                    {
                                        if (!yes)
                                        {
                                            deps.Log.Value.Info("Selected '" + UIResources.Cancel + "'!");
                                            scannedExciseStamp = null;
                                            scannedEan = null;
                                            PopupContent = null;
                                            ResetScanned();
                                        }
                                        else
                                        {
                                            deps.Log.Value.Info("Selected to choose product manually!");
                                            ChooseProduct();
                                        }
                                    },
                                    UIResources.ChooseProduct,
                                    UIResources.Cancel,
                                    noAsDefault: false);

                            return true;
                        }
                        // The result is returned to the scan popup. It is false only when the
                        // open-for-bottling data is null with no errors.
                        return IsShownEnterBottlesOrSelectProduct(productId);
                    }

                    deps.Log.Value.Info($"Ean: {ean} with length: {ean.Length} is not valid!");
                    // An invalid EAN shows an error. OK returns to the previous content and drops
                    // the EAN so another can be entered.
                    PopupContent = new OkMessageViewModel(UIResources.Error, UIResources.EanIsInvalid, () =>
                    {
                        GoToPreviousContent();
                        scannedEan = null;
                    }, false);
                    return false;
                },
                deps.ScanViewModelDependencies.Value,
                true,
                UIResources.ChooseProduct);

            PopupContent = scanViewModel;
        }

        /// <summary>
        /// Adds a bottle for productId when it appears in the open-for-bottling data; otherwise
        /// passes it to ShowNomenclatureDisabledOrChooseProduct. Returns false only when the data
        /// is null and no errors were reported, which means nothing was shown.
        /// </summary>
        internal bool IsShownEnterBottlesOrSelectProduct(Guid productId)
        {
            var availableOpenForBottlingProducts = deps.StrongAlcoholDataOperations.Value.GetOpenForBottlingData(out var error);

            if (availableOpenForBottlingProducts == null)
            {
                // Null data together with errors is treated like a product that is not available,
                // so the error handling downstream can show it.
                if (error == null || !error.Any())
                {
                    deps.Log.Value.Warn("Strong alcohol products GetOpenForBottlingData returned null");
                    return false;
                }

                ShowNomenclatureDisabledOrChooseProduct(new[] { productId }, productId);
                return true;
            }

            // If the user is asked about products that have just become unavailable, the callback
            // reruns this method for the same product, so the current call stops and reports that
            // something was shown.
            if (IsAskedAboutNewlyUnavailableProducts(availableOpenForBottlingProducts, "adding the scanned product",
                () => IsShownEnterBottlesOrSelectProduct(productId)))
            {
                return true;
            }

            var productForBottling = availableOpenForBottlingProducts.FirstOrDefault(x => x.ProductId == productId);

            if (productForBottling == null)
            {
                deps.Log.Value.Info($"Product with id: {productId} not found in strong alcohol products");
                ShowNomenclatureDisabledOrChooseProduct(new[] { productId }, productId);
                return true;
            }

            deps.Log.Value.Info($"Found product with id: {productId}, name: {productForBottling.Name}");
            AddBottleForProduct(productForBottling);
            return true;
        }

        /// <summary>
        /// Decides what to show for scanned products that cannot be added directly: the
        /// configuration errors, a nomenclature-disabled message, or the product chooser with
        /// productIdToSelect preselected.
        /// </summary>
        private void ShowNomenclatureDisabledOrChooseProduct(
            IReadOnlyCollection<Guid> scannedProductIds,
            Guid productIdToSelect = default)
        {
            // Nothing is shown here while the main terminal is unreachable; the log states that
            // the waiting popup covers this state.
            if (isMainTerminalUnavailable)
            {
                deps.Log.Value.Info(
                    "Handling the scanned product is skipped: no connection to the main terminal, " +
                    "the waiting popup is shown.");
                return;
            }

            var availableOpenForBottlingProducts = deps.StrongAlcoholDataOperations.Value.GetOpenForBottlingData(out var error);

            // Errors other than "strong alcohol products not configured" are sent to
            // ChooseProduct, which displays them in a message.
            if (availableOpenForBottlingProducts == null
                && error != null && error.Any()
                && !InventarisationProductAvailability.IsOnlyStrongAlcoholProductsNotConfigured(error))
            {
                deps.Log.Value.Warn(
                    $"Strong alcohol configuration has errors ({string.Join(", ", error)}). " +
                    "Showing the product choice to report them.");
                ChooseProduct(productIdToSelect);
                return;
            }

            var availableProducts = InventarisationProductAvailability.GetAvailableProductsOrEmpty(
                availableOpenForBottlingProducts, error);

            // As in the other entry points, a question about newly unavailable products defers the
            // rest of the work to the callback, which reruns this method with the same arguments.
            if (IsAskedAboutNewlyUnavailableProducts(availableProducts, "handling the scanned product",
                () => ShowNomenclatureDisabledOrChooseProduct(scannedProductIds, productIdToSelect)))
            {
                return;
            }

            // If the nomenclature-disabled message was shown for these ids, the chooser is not
            // opened.
            if (IsShownNomenclatureDisabled(scannedProductIds))
            {
                return;
            }

            ChooseProduct(productIdToSelect);
        }

        /// <summary>
        /// Returns Guid.Empty when no EAN is stored or the barcode lookup finds nothing. Callers
        /// test the result against default.
        /// </summary>
        public Guid GetProductIdByEan()
        {
            if (string.IsNullOrEmpty(scannedEan))
            {
                return default;
            }

            var product = deps.PluginOperations.Value.GetProductByBarcode(scannedEan);
            deps.Log.Value.Info("By entered ean: " + scannedEan + " received from front " +
                                (product == null ? "nothing!" : $"product id: {product.Id}, name: {product.Name}"));
            return product?.Id ?? default;
        }

        /// <summary>
        /// Opens the chooser over the open-for-bottling products. It checks, in this order:
        /// terminal availability, newly unavailable products, the not-configured case, other
        /// errors, and null data.
        /// </summary>
        internal void ChooseProduct(Guid productId = default)
        {
            if (isMainTerminalUnavailable)
            {
                deps.Log.Value.Info(
                    "ChooseProduct is skipped: no connection to the main terminal, the waiting popup is shown.");
                return;
            }

            var availableOpenForBottlingProducts = deps.StrongAlcoholDataOperations.Value.GetOpenForBottlingData(out var error);

            if (IsAskedAboutNewlyUnavailableProducts(
                InventarisationProductAvailability.GetAvailableProductsOrEmpty(availableOpenForBottlingProducts, error),
                "choosing a product", () => ChooseProduct(productId)))
            {
                return;
            }

            // The not-configured case gets its own message, before the generic error list.
            if (InventarisationProductAvailability.IsOnlyStrongAlcoholProductsNotConfigured(error))
            {
                ShowStrongAlcoholProductsNotConfigured();
                return;
            }

            if (error != null && error.Any())
            {
                deps.Log.Value.Warn($"ChooseProduct: configuration has errors: {string.Join(", ", error)}");
                // All configuration errors are shown in one message, one per line. OK returns to
                // the previous content.
                PopupContent = new OkMessageViewModel(
                    UIResources.Error,
                    string.Join(Environment.NewLine, error),
                    () => GoToPreviousContent(),
                    false);
                return;
            }

            // Null data with no errors is only logged, and no popup is opened.
            if (availableOpenForBottlingProducts == null)
            {
                deps.Log.Value.Warn("ChooseProduct: strong alcohol products GetOpenForBottlingData returned null");
                return;
            }

            // With no productId the first product is preselected. Otherwise the matching product
            // is preselected, or null if it is not in the list.
            PopupContent = new ChooserViewModel<IStrongAlcoholProductForBottling>(
                UIResources.SelectProduct,
                availableOpenForBottlingProducts, i => i.Name, productId == default
                    ? availableOpenForBottlingProducts.FirstOrDefault()
                    : availableOpenForBottlingProducts.FirstOrDefault(x => x.ProductId == productId),
                chosenProduct =>
                {
                    // Any exception from adding the bottle goes to HandleError instead of escaping
                    // the chooser callback.
                    try
                    {
                        if (chosenProduct == null)
                        {
                            // Cancelling is logged as a button press, and the scan state is
                            // cleared like the other cancel paths.
                            PluginButtonPressLogger.LogPressedButton(UIResources.Cancel);
                            scannedExciseStamp = null;
                            scannedEan = null;
                            PopupContent = null;
                            ResetScanned();
                            return;
                        }

                        AddBottleForProduct(chosenProduct);
                    }
                    catch (Exception ex)
                    {
                        HandleError(ex);
                    }
                });
        }
    }
}
