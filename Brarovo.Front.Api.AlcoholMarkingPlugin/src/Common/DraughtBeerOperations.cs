/*
 * Guides a user through attaching a keg to a tap. It first checks that settings and reference data
 * are filled in. The user then picks a tap, scans or types the keg's mark code and confirms the
 * product, and may also enter expiration hours and a volume. The keg is then recorded on the tap
 * and, when configured, a withdrawal document is queued. ConnectingKegToTap drives the dialogs in
 * order: TryGetDataForConnectToTap loads the products and taps and reports every missing setting
 * at once, ChooseTap shows the tap picker, and SaveProductExpirationAfterKegConnected stores the
 * entered expiration as the product default. A cancel at any step ends the flow with an info log
 * and no stored changes, while an unexpected exception is logged and shown in an error popup.
 */
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using System.Linq;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.View;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    /// <summary>
    /// Draught beer operations
    /// </summary>
    internal class DraughtBeerOperations : IDraughtBeerOperations
    {
        /// <summary>
        /// Dependecies for DraughtBeerOperations
        /// </summary>
        private readonly IDraughtBeerOperationsDependencies deps;

        /// <summary>
        /// Constructor for "Draught Beer Operations"
        /// </summary>
        /// <param name="deps"></param>
        public DraughtBeerOperations(IDraughtBeerOperationsDependencies deps)
        {
            this.deps = deps;
        }

        /// <summary>
        /// Начать отслеживание розлива
        /// </summary>
        public void ConnectingKegToTap(IViewManager viewManager)
        {
            // The outer catch turns any failure, including the ArgumentOutOfRangeException for an
            // unexpected dialog result type, into a logged error and a popup, so nothing
            // propagates to the caller.
            try
            {
                // The config read here decides the later expiration, volume and withdrawal steps;
                // TryGetDataForConnectToTap reads its own copy for validation.
                Config config = deps.ConfigService.Value.GetConfig();

                IReadOnlyCollection<ConnectionKegToTapProduct> kegAlcoholProducts;
                IList<ITapKegEntityItem> taps;

                // On failure the helper has already logged and shown every problem, so the flow
                // only needs to return.
                if (!TryGetDataForConnectToTap(viewManager, out kegAlcoholProducts, out taps))
                {
                    return;
                }

                // ChooseTap preselects the first tap; a null result means the user cancelled.
                ITapKegEntityItem tap = ChooseTap(viewManager, taps);
                if (tap == null)
                {
                    deps.Log.Value.Info("ConnectingKegToTap: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // A tap with a ProductId already has a keg, so the user must confirm replacing it;
                // declining leaves the tap untouched.
                if (tap.ProductId != null && !viewManager.ShowOkCancelPopup(UIResources.Confirmation, string.Format(UIResources.ConfirmationTapBusyChangeTapFormat, tap.Name)))
                {
                    deps.Log.Value.Info("ConnectingKegToTap: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // The dialog accepts either typed text or a scanned barcode, and the concrete
                // result type below decides which property holds the mark code.
                IInputDialogResult inputDialogResult = viewManager.ShowExtendedKeyboardDialog(string.Format(UIResources.ScanMarkFormat, tap.Name), "", true, int.MaxValue, false, false, false, true);
                if (inputDialogResult == null)
                {
                    deps.Log.Value.Info("ConnectingKegToTap: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                string markCode;
                switch (inputDialogResult)
                {
                    case StringInputDialogResult stringResult:
                        markCode = stringResult.Result;
                        break;
                    case BarcodeInputDialogResult barcodeResult:
                        markCode = barcodeResult.Barcode;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Отбрасываем ведущий символ-разделитель GS
                if (markCode?.FirstOrDefault() == '\u001D')
                {
                    markCode = markCode.Substring(1);
                }

                // After the leading separator is stripped, a code that held only that character
                // becomes empty and is rejected here together with blank input.
                if (string.IsNullOrWhiteSpace(markCode))
                {
                    deps.Log.Value.Info("ConnectingKegToTap: rejected: the mark code is empty.");
                    viewManager.ShowErrorPopup(UIResources.MarkCodeCannotBeEmpty);
                    return;
                }

                string gtin = string.Empty;
                try
                {
                    // Only a BarcodeException is handled locally, by showing its message and
                    // stopping; any other exception reaches the outer catch.
                    gtin = deps.BarcodeHelper.Value.GetGtinFromMarkCode(markCode);
                }
                catch (BarcodeException ex)
                {
                    deps.Log.Value.Info("ConnectingKegToTap: rejected: invalid mark code: " + ex.Message);
                    viewManager.ShowErrorPopup(ex.Message);
                    return;
                }

                IProduct frontProduct = deps.PluginOperations.Value.GetProductByBarcode(gtin);
                // If no product matches the GTIN and it starts with '0', the lookup is retried
                // without that digit, e.g. "04600000000001" is retried as "4600000000001".
                if (frontProduct == null && gtin.FirstOrDefault() == '0')
                {
                    frontProduct = deps.PluginOperations.Value.GetProductByBarcode(gtin.Substring(1));
                }

                // The chooser preselects the first keg product unless the product found from the
                // mark code is among the keg products; the user can still pick a different one.
                ConnectionKegToTapProduct product = kegAlcoholProducts.FirstOrDefault();
                if (frontProduct != null)
                {
                    var productByBarcode = kegAlcoholProducts.FirstOrDefault(p => p.ProductId == frontProduct.Id);
                    if (productByBarcode != null)
                    {
                        product = productByBarcode;
                    }
                }

                var productChooserViewModel = new ChooserViewModel<ConnectionKegToTapProduct>(
                    UIResources.Selection,
                    kegAlcoholProducts.ToList(),
                    i => i.Name,
                    product);
                // The result is read right after Show returns, and a null Result is treated as a
                // cancel.
                deps.WindowsShower.Value.Show(productChooserViewModel);
                product = productChooserViewModel.Result;
                if (product == null)
                {
                    deps.Log.Value.Info("ConnectingKegToTap: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // expirationHours is the capped value stored with the keg, while
                // enteredExpirationHours keeps the raw input so it can be saved as the product
                // default.
                int? expirationHours = null;
                int? enteredExpirationHours = null;
                DateTime openedAt = DateTime.Now;
                if (config.IsUseKegExpirationToChestnyZnak)
                {
                    // The numeric dialog is prefilled with the product's stored expiration; a null
                    // result means the user cancelled.
                    var expirationHoursResult = (NumberInputDialogResult)viewManager.ShowInputDialog(UIResources.EnterExpirationHours, InputDialogTypes.Numeric, product.Expiration);
                    if (expirationHoursResult == null)
                    {
                        deps.Log.Value.Info("ConnectingKegToTap: finished without changes (cancelled by user or nothing selected).");
                        return;
                    }

                    enteredExpirationHours = expirationHoursResult.Number;
                    // The cap is the number of whole hours left between now and DateTime.MaxValue,
                    // rounded, so openedAt plus the stored hours stays within the DateTime range;
                    // an entry of 2,000,000,000 hours is cut to that limit of roughly 70 million.
                    var maxExpirationHours = Convert.ToInt32(Math.Round((DateTime.MaxValue - openedAt).TotalHours, 0, MidpointRounding.AwayFromZero));
                    expirationHours = enteredExpirationHours > maxExpirationHours ? maxExpirationHours : enteredExpirationHours;
                }

                decimal? manualVolume = null;
                if (config.IsSendKegBeerEgaisWriteOffActs)
                {
                    // Index 0 of the chooser is the manual-entry option, so a picked index i
                    // greater than 0 maps to volumes[i - 1]; for example, index 3 gives 20.
                    int[] volumes = new int[] { 10, 15, 20, 30, 50 };

                    List<string> volumeChoices = new List<string> { UIResources.ManualVolume };
                    volumeChoices.AddRange(volumes.Select(v => v.ToString()));

                    const ButtonWidth volumeChoiceButtonWidth = ButtonWidth.Third;

                    // Passing -1 as the preselected index leaves nothing selected; a returned -1
                    // means the user cancelled.
                    int selectedVolumeIndex = viewManager.ShowChooserPopup(
                        UIResources.SelectVolume,
                        volumeChoices,
                        -1,
                        volumeChoiceButtonWidth);

                    if (selectedVolumeIndex == -1)
                    {
                        deps.Log.Value.Info("ConnectingKegToTap: finished without changes (cancelled by user or nothing selected).");
                        return;
                    }
                    else if (selectedVolumeIndex == 0)
                    {
                        var manualVolumeResult = viewManager.ShowInputDialog(UIResources.EnterVolume, InputDialogTypes.Numeric, null);
                        if (manualVolumeResult == null)
                        {
                            deps.Log.Value.Info("ConnectingKegToTap: finished without changes (cancelled by user or nothing selected).");
                            return;
                        }

                        manualVolume = ((NumberInputDialogResult)manualVolumeResult).Number;
                    }
                    else
                    {
                        // The chosen label is parsed back into its number, which works because
                        // every entry after index 0 came from an int.
                        manualVolume = int.Parse(volumeChoices[selectedVolumeIndex]);
                    }
                }

                // AddKegOnTap returns the id of the new draught beer document, which becomes the
                // parent of the optional withdrawal document below.
                Guid parentDocumentDraughtBeerId = deps.KegTapAndAmountDbOperations.Value.AddKegOnTap(tap.Id, product.ProductId, markCode, openedAt, expirationHours, manualVolume);

                deps.Log.Value.Info($"New draught beer document added to processing queue: Tap name - [{tap.Name}], ProductId - [{product.ProductId}], Product name - [{product.Name}], Markcode - [{markCode}], Expiration - [{expirationHours}]");

                if (config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak)
                {
                    // The withdrawal document reuses the same mark code and opening time as the
                    // keg connection.
                    deps.KegTapAndAmountDbOperations.Value.CreateDraughtBeerWithdrawalDocument(
                        markCode,
                        openedAt,
                        parentDocumentDraughtBeerId);

                    deps.Log.Value.Info($"New withdrawal draught beer document added to processing queue: Parent draught beer document id - [{parentDocumentDraughtBeerId}], Markcode - [{markCode}]");
                }
                else
                {
                    deps.Log.Value.Info($"Withdrawal draught beer document not created - IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = [{config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak}]");
                }

                // This only runs when the expiration dialog was shown. It runs after the keg is
                // recorded, and a failure here is only logged, so it cannot undo the connection.
                if (enteredExpirationHours != null)
                {
                    SaveProductExpirationAfterKegConnected(tap, product, enteredExpirationHours.Value);
                }

                // The success text names the volume only when one was chosen or entered.
                viewManager.ShowOkPopup(
                    UIResources.Message,
                    manualVolume == null ? string.Format(UIResources.TapConnectionSuccessfullFormat, product.Name) : string.Format(UIResources.TapConnectionWithVolumeSuccessfullFormat, product.Name, manualVolume));
            }
            catch (Exception e)
            {
                // The log entry uses the ExceptionMessages extension, while the popup shows only
                // the top-level Message.
                deps.Log.Value.Error("Error while ConnectingKegToTap button: " + e.ExceptionMessages());
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Проверяет данные, необходимые для начала розлива.
        /// </summary>
        /// <param name="viewManager">viewManager</param>
        /// <param name="kegAlcoholProducts">Продукты, розлив которых может происходить на точке</param>
        /// <param name="taps">Краны, на точке</param>
        /// <returns></returns>
        internal bool TryGetDataForConnectToTap(
            IViewManager viewManager,
            out IReadOnlyCollection<ConnectionKegToTapProduct> kegAlcoholProducts,
            out IList<ITapKegEntityItem> taps)
        {
            // Problems are collected instead of returning on the first one, so the user sees them
            // all in a single popup.
            var exceptions = new List<string>();

            Config config = deps.ConfigService.Value.GetConfig();

            // With UseVersionWithLoadTTK, keg products come from menu item product infos, filtered
            // by availability and sorted by raw product name, and their expiration is taken as
            // stored.
            if (config.UseVersionWithLoadTTK)
            {
                List<IMenuItemProductInfoEntityItem> menuItemProductInfos = deps.KegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos()
                    .WhereProductAvailableInPlugin(config.IsShowProductsWithoutDishes)
                    .OrderBy(i => i.RawProductName)
                    .ToList();

                kegAlcoholProducts = menuItemProductInfos.Select(i => new ConnectionKegToTapProduct(i.RawProductId, i.RawProductName, i.Expiration)).ToList();
            }
            else
            {
                // Otherwise, keg products are the active products whose id is registered as a keg
                // alcohol product. ExpirationTime is converted to whole hours with
                // Convert.ToInt32, which rounds halves to even, so 2.5 hours becomes 2.
                IList<IKegAlcoholProductEntityItem> kegAlcoholProductsIds = deps.KegTapAndAmountDbOperations.Value.GetAllKegAlcoholProducts();

                kegAlcoholProducts = deps.PluginOperations.Value.GetActiveProducts()
                    .Where(product => kegAlcoholProductsIds.Any(p => p.ProductId == product.Id))
                    .OrderBy(i => i.Name)
                    .Select(i => new ConnectionKegToTapProduct(i.Id, i.Name, i.ExpirationTime != null ? Convert.ToInt32(i.ExpirationTime.Value.TotalHours) : (int?)null))
                    .ToList();

                // Configured amounts are only required in the non-TTK mode.
                var amounts = deps.KegTapAndAmountDbOperations.Value.GetAllAmounts();
                if (!amounts.Any())
                {
                    exceptions.Add(UIResources.AmountsNotConfiguredError);
                }
            }

            // Both out parameters are assigned on every path, so callers get the loaded lists even
            // when the method returns false.
            if (!kegAlcoholProducts.Any())
            {
                exceptions.Add(UIResources.KegProductsNotConfiguredError);
            }

            taps = deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps();
            if (!taps.Any())
            {
                exceptions.Add(UIResources.TapsNotConfiguredError);
            }

            if (string.IsNullOrWhiteSpace(config.Inn))
            {
                exceptions.Add(UIResources.InnNotConfiguredError);
            }

            // Exactly one of Kpp and FiasId must be filled; both empty and both set are separate
            // errors.
            if (string.IsNullOrWhiteSpace(config.Kpp) && string.IsNullOrWhiteSpace(config.FiasId))
            {
                exceptions.Add(UIResources.KppOrFiasIdNotConfiguredError);
            }
            else if (!string.IsNullOrWhiteSpace(config.Kpp) && !string.IsNullOrWhiteSpace(config.FiasId))
            {
                exceptions.Add(UIResources.KppOrFiasIdBothConfiguredError);
            }

            if (!exceptions.Any())
            {
                return true;
            }

            // The log joins the errors with "; " on one line, while the popup shows one error per
            // line.
            deps.Log.Value.Info("ConnectingKegToTap: rejected: settings or reference data for connecting a keg are not filled: " + string.Join("; ", exceptions));
            viewManager.ShowErrorPopup(string.Join("\n", exceptions));
            return false;
        }

        /// <summary>
        /// Save product expiration as the default product expiration if needed (if product expiration does not exist or the product has updated).
        /// </summary>
        /// <param name="tap">Selected tap entity item</param>
        /// <param name="product">Selected product</param>
        /// <param name="expirationHours">Expiration to save</param>
        internal void SaveProductExpirationAfterKegConnected(ITapKegEntityItem tap, ConnectionKegToTapProduct product, int expirationHours)
        {
            // The keg is already recorded when this runs, so an error here is logged instead of
            // being allowed to reach the outer catch and show an error popup.
            try
            {
                SaveProductExpirationIfNeed(product, expirationHours);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Keg is connected to the tap [{tap.Name}], but the expiration [{expirationHours}] of product [{product.Name}] is not saved as the product default.", ex);
            }
        }

        /// <summary>
        /// Сохраняет срок годности продукта по умолчанию, если это необходимо (если срок годности не существует или обновился продукт).
        /// </summary>
        /// <param name="product">Выбранный продукт</param>
        /// <param name="expiration">Срок годности для сохранения</param>
        private void SaveProductExpirationIfNeed(ConnectionKegToTapProduct product, int expiration)
        {
            Config config = deps.ConfigService.Value.GetConfig();
            // Only the TTK mode stores a default expiration. The write is skipped when the entered
            // value equals the stored one, and a stored null counts as different.
            if (config.UseVersionWithLoadTTK)
            {
                if (product.Expiration != expiration)
                {
                    deps.KegTapAndAmountDbOperations.Value.ChangeMenuItemProductInfoExpiration(product.ProductId, expiration);
                }
            }
        }

        /// <summary>
        /// Выбор крана
        /// </summary>
        /// <param name="viewManager">viewManager</param>
        /// <param name="taps"></param>
        /// <param name="title"></param>
        public ITapKegEntityItem ChooseTap(
            IViewManager viewManager,
            IList<ITapKegEntityItem> taps,
            string title = null)
        {
            // The first tap is preselected and the buttons are half width; a null title falls back
            // to the default tap-selection text, and a cancel returns null.
            return viewManager.ShowChooserPopup(
                title ?? UIResources.SelectTap,
                taps,
                i => i.Name,
                taps.FirstOrDefault(),
                ButtonWidth.Half);
        }
    }
}
