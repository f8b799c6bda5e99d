/*
 * Connects a keg to a draught tap at the register and queues the documents that record it.
 * ConnectingKegToTap drives one cashier dialog in order: it checks the settings, has the cashier
 * choose a tap, scans the keg mark, picks the product and, if the config asks for them, enters the
 * expiration and the volume. It then stores the keg on the tap through the keg/tap database
 * operations. Cancelling any step returns without saving anything. Each service is resolved lazily
 * from the plugin container and the config is re-read on each call, so a change in settings
 * applies to the next connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using IConfigService = Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs.IConfigService;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal class DraughtBeerOperations : IDraughtBeerOperations
    {
        /// <summary>
        /// Each Lazy resolves its service from ContainerService on first use only, so creating this
        /// class does not touch the container.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        private readonly Lazy<IBarcodeHelper> barcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        private readonly Lazy<IKegTapAndAmountDbOperations> kegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
        private readonly Lazy<IWindowsShower> windowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());

        /// <summary>
        /// Алкоголь в разлив. Подключение кеги к крану.
        /// Последовательность операций:
        /// 1) Запросить кран разлива. Если кран занят, запросить подтверждение замены
        /// 2) Запросить считывание КМ кеги
        /// 3) Запросить выбор продукта кеги
        /// 4) При необходимости запросить срок годности и объём кеги
        /// 5) Сформировать документ
        /// </summary>
        public void ConnectingKegToTap(IViewManager viewManager)
        {
            // Any exception from the steps below, including the one for an unknown dialog result
            // type, is logged and shown to the cashier in the catch at the end.
            try
            {
                log.Value.Info($"Pressed \"{UIResources.ConnectKegToTap}\".");
                var curConfig = configService.Value.GetConfig();
                // All settings errors are shown at once inside the helper, and the flow stops
                // before any dialog opens.
                if (!TryGetDataForConnectToTap(viewManager,
                    out var kegAlcoholProducts, out var taps))
                {
                    return;
                }
                // The helper guarantees taps is non-empty here, and a null result means the
                // cashier cancelled.
                var selectedTap = ChooseTap(viewManager, taps);
                if (selectedTap == null)
                {
                    return;
                }
                // A tap counts as busy when it already has a ProductId, and replacing its keg
                // needs explicit confirmation.
                if (selectedTap.ProductId.HasValue && !viewManager.ShowOkCancelPopup(UIResources.Confirmation, string.Format(UIResources.ConfirmationTapBusyChangeTapFormat, selectedTap.Name)))
                {
                    return;
                }
                // The keg mark can arrive either as typed text or as a scanned barcode, and the
                // two result types are handled below.
                var inputKegDialogResult = viewManager.ShowExtendedKeyboardDialog(string.Format(UIResources.ScanMarkFormat, selectedTap.Name), "", true);
                if (inputKegDialogResult == null)
                {
                    return;
                }
                string markCode;
                if (inputKegDialogResult is StringInputDialogResult stringInputDialogResult)
                {
                    markCode = stringInputDialogResult.Result;
                }
                else if (inputKegDialogResult is BarcodeInputDialogResult barcodeInputDialogResult)
                {
                    markCode = barcodeInputDialogResult.Barcode;
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
                // A leading character with code 29 is removed before the mark is used or stored,
                // so a scan that starts with it and one that does not give the same mark.
                if (markCode?.FirstOrDefault() == 29)
                {
                    markCode = markCode.Substring(1);
                }
                if (string.IsNullOrWhiteSpace(markCode))
                {
                    viewManager.ShowErrorPopup(UIResources.MarkCodeCannotBeEmpty);
                    return;
                }
                var kegBarcode = string.Empty;
                try
                {
                    // If the GTIN cannot be extracted, the error text is shown and the connection
                    // is abandoned.
                    kegBarcode = barcodeHelper.Value.GetGtinFromMarkCode(markCode);
                }
                catch (BarcodeException ex)
                {
                    viewManager.ShowErrorPopup(ex.Message);
                    return;
                }
                var frontProduct = PluginContext.Operations.GetProductByBarcode(kegBarcode, false);
                // A GTIN with a leading zero that matches no product is tried again without that
                // zero, for example a 14-digit value looked up as 13 digits.
                if (frontProduct == null && kegBarcode.FirstOrDefault() == '0')
                {
                    frontProduct = PluginContext.Operations.GetProductByBarcode(kegBarcode.Substring(1), false);
                }
                // The product list starts on its first entry and moves to the product the scanned
                // barcode resolved to, but only when that product is one of the keg products. The
                // cashier can still change it.
                var kegAlcoholProduct = kegAlcoholProducts.FirstOrDefault();
                if (frontProduct != null)
                {
                    var foundedKegAlcoholProduct = kegAlcoholProducts.FirstOrDefault(p => p.ProductId == frontProduct.Id);
                    if (foundedKegAlcoholProduct != null)
                    {
                        kegAlcoholProduct = foundedKegAlcoholProduct;
                    }
                }
                // Show blocks until the chooser closes, and a null Result means the selection was
                // cancelled.
                var chooserViewModel = new ChooserViewModel<ConnectionKegToTapProduct>(UIResources.Selection, kegAlcoholProducts.ToList(), i => i.Name, kegAlcoholProduct);
                windowsShower.Value.Show(chooserViewModel);
                kegAlcoholProduct = (ConnectionKegToTapProduct)chooserViewModel.Result;
                if (kegAlcoholProduct == null)
                {
                    return;
                }
                // oldExpiration keeps the hours exactly as typed so they can be saved back to the
                // product, while expiration is clamped for the document.
                int? expiration = null, oldExpiration = null;
                var startDateTime = DateTime.Now;
                if (curConfig.IsUseKegExpirationToChestnyZnak)
                {
                    var expirationForSend =
                        (NumberInputDialogResult)viewManager.ShowInputDialog(UIResources.EnterExpirationHours, InputDialogTypes.IntegerNumber, kegAlcoholProduct.Expiration);
                    if (expirationForSend == null)
                    {
                        return;
                    }
                    oldExpiration = expirationForSend.Number;
                    // The clamp is the number of hours left between now and DateTime.MaxValue,
                    // rounded. A larger input is cut down to that bound so the start time plus the
                    // expiration cannot go past DateTime.MaxValue.
                    var maxExpiration = Convert.ToInt32(Math.Round((DateTime.MaxValue - startDateTime).TotalHours, 0, MidpointRounding.AwayFromZero));
                    expiration = oldExpiration > maxExpiration ? maxExpiration : oldExpiration;
                }
                decimal? volume = null;
                if (curConfig.IsSendKegBeerEgaisWriteOffActs)
                {
                    // Index 0 of the chooser is manual entry and the preset volumes follow. Index
                    // 3, for example, parses the string "20" and gives a volume of 20, while -1
                    // means cancel.
                    var beerVolumes = new[] { 10, 15, 20, 30, 50 };
                    var variantsOfChoose = new List<string> { UIResources.ManualVolume };
                    variantsOfChoose.AddRange(beerVolumes.Select(v => v.ToString()));
                    var userChoiceNumberIndex = viewManager.ShowChooserPopup(UIResources.SelectVolume, variantsOfChoose);
                    switch (userChoiceNumberIndex)
                    {
                        case -1:
                            return;
                        case 0:
                            var inputVolumeDialog = viewManager.ShowInputDialog(UIResources.EnterVolume, InputDialogTypes.IntegerNumber);
                            if (inputVolumeDialog == null)
                            {
                                return;
                            }
                            volume = ((NumberInputDialogResult)inputVolumeDialog).Number;
                            break;
                        default:
                            volume = int.Parse(variantsOfChoose[userChoiceNumberIndex]);
                            break;
                    }
                }

                // The id returned here becomes the parent of the withdrawal document created
                // below.
                var kegTapOpenItemDocumentId = kegTapAndAmountDbOperations.Value.AddKegOnTap(selectedTap.Id, kegAlcoholProduct.ProductId, markCode, startDateTime, expiration, volume);
                log.Value.Info($"New draught beer document added to processing queue: Tap name - [{selectedTap.Name}], ProductId - [{kegAlcoholProduct.ProductId}], Product name - [{kegAlcoholProduct.Name}], Markcode - [{markCode}], Expiration - [{expiration}]");
                if (curConfig.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak)
                {
                    kegTapAndAmountDbOperations.Value.CreateDraughtBeerWithdrawalDocument(markCode, startDateTime, kegTapOpenItemDocumentId);
                    log.Value.Info($"New withdrawal draught beer document added to processing queue: Parent draught beer document id - [{kegTapOpenItemDocumentId}], Markcode - [{markCode}]");
                }
                else
                {
                    log.Value.Info($"Withdrawal draught beer document not created - IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = [{curConfig.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak}]");
                }
                // The success text includes the volume only when a volume was chosen.
                viewManager.ShowOkPopup(UIResources.Message, !volume.HasValue ?
                    string.Format(UIResources.TapConnectionSuccessfullFormat, kegAlcoholProduct.Name) :
                    string.Format(UIResources.TapConnectionWithVolumeSuccessfullFormat, kegAlcoholProduct.Name, volume));
                // The product's expiration is saved after the keg is stored and the popup closes,
                // and only when the expiration step ran.
                if (oldExpiration != null)
                {
                    SaveProductExpirationIfNeed(kegAlcoholProduct, oldExpiration.Value);
                }
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while ConnectingKegToTap button: " + ex.ExceptionMessages());
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Validates the configuration and loads the keg products and taps, collecting every
        /// problem before showing them in one popup joined by newlines. Both out parameters are
        /// assigned even when it returns false. Products come from menu item product infos when
        /// UseVersionWithLoadTTK is set, and otherwise from the active products that are listed as
        /// keg products.
        /// </summary>
        private bool TryGetDataForConnectToTap(IViewManager viewManager, 
            out IReadOnlyCollection<ConnectionKegToTapProduct> kegAlcoholProducts,
            out IList<ITapKegEntityItem> taps)
        {
            var errors = new List<string>();
            var curConfig = configService.Value.GetConfig();

            if (curConfig.UseVersionWithLoadTTK)
            {
                var menuItemProductInfos = kegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos();
                // Only entries that are products and marked in use are kept, sorted by raw product
                // name.
                var productsToDisplay = menuItemProductInfos.Where(i => i.IsProduct() && i.IsUse).OrderBy(i => i.RawProductName).ToList();
                if (!curConfig.IsShowProductsWithoutDishes)
                {
                    productsToDisplay = productsToDisplay.FilterOnlyProductsWithoutDishes(menuItemProductInfos).ToList();
                }
                kegAlcoholProducts =
                    productsToDisplay.Select(i => new ConnectionKegToTapProduct(i.RawProductId, i.RawProductName, i.Expiration)).ToList();
            }
            else
            {
                var kegAlcoholProductsIds = kegTapAndAmountDbOperations.Value.GetAllKegAlcoholProducts();
                kegAlcoholProducts = PluginContext.Operations.GetActiveProducts()
                    .Where(product => kegAlcoholProductsIds.Any(p => p.ProductId == product.Id))
                    .OrderBy(i => i.Name)
                    .Select(i =>
                    {
                        var productId = i.Id;
                        var productName = i.Name;
                        // The expiration TimeSpan becomes whole hours through Convert.ToInt32,
                        // which rounds to the nearest integer, for example 36.4 hours becoming 36.
                        var exp = i.ExpirationTime.HasValue
                            ? Convert.ToInt32(i.ExpirationTime.Value.TotalHours)
                            : default(int?);
                        return new ConnectionKegToTapProduct(productId, productName, exp);
                    }).ToList();
                // The amounts check applies only in this mode and not in the TTK mode.
                if (!kegTapAndAmountDbOperations.Value.GetAllAmounts().Any())
                {
                    errors.Add(UIResources.AmountsNotConfiguredError);
                }
            }

            if (!kegAlcoholProducts.Any())
            {
                errors.Add(UIResources.KegProductsNotConfiguredError);
            }
            taps = kegTapAndAmountDbOperations.Value.GetAllKegTaps();
            if (!taps.Any())
            {
                errors.Add(UIResources.TapsNotConfiguredError);
            }
            if (string.IsNullOrWhiteSpace(curConfig.Inn))
            {
                errors.Add(UIResources.InnNotConfiguredError);
            }
            // Exactly one of Kpp and FiasId must be set, and having neither or both is reported as
            // an error.
            if (string.IsNullOrWhiteSpace(curConfig.Kpp) && string.IsNullOrWhiteSpace(curConfig.FiasId))
            {
                errors.Add(UIResources.KppOrFiasIdNotConfiguredError);
            }
            else if (!string.IsNullOrWhiteSpace(curConfig.Kpp) && !string.IsNullOrWhiteSpace(curConfig.FiasId))
            {
                errors.Add(UIResources.KppOrFiasIdBothConfiguredError);
            }

            if (!errors.Any())
            {
                return true;
            }
            viewManager.ShowErrorPopup(string.Join("\n", errors));
            return false;
        }

        /// <summary>
        /// Writes the entered hours back to the menu item product info, only in TTK mode and only
        /// when they differ from the product's current expiration, so an unchanged value causes no
        /// write.
        /// </summary>
        private void SaveProductExpirationIfNeed(ConnectionKegToTapProduct product, int expiration)
        {
            if (configService.Value.GetConfig().UseVersionWithLoadTTK && product.Expiration != expiration)
            {
                kegTapAndAmountDbOperations.Value.ChangeMenuItemProductInfoExpiration(product.ProductId, expiration);
            }
        }

        /// <summary>
        /// Запросить выбор пользователя о выборе крана бара на котором будет установлена итем документ
        /// </summary>
        /// <returns>Кран выбранный пользователем</returns>
        public ITapKegEntityItem ChooseTap(IViewManager viewManager, IList<ITapKegEntityItem> taps, string title = null)
        {
            // The chooser opens on the first tap, and the title falls back to the standard tap
            // prompt when none is given.
            return viewManager.ShowChooserPopup(title ?? UIResources.SelectTap, taps, i => i.Name, taps.FirstOrDefault());
        }
    }
}
