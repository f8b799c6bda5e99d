/*
 * Runs the actions of the strong alcohol menu. Each public method carries a SettingOrOperation
 * attribute, takes an IViewManager, asks the user for input through a keyboard, a dialog or a
 * window, and writes the result through the config service or the open-for-bottling database
 * operations. Each public method also logs the outcome and catches its own exceptions, showing
 * them as an error popup. ChangeExciseStampVolume is the longest path: it finds the record by
 * excise stamp, lets the user pick a product and enter a volume, raises that volume to the already
 * used amount if needed, and saves. SendExciseStampStatusAfterVolumeChange then compares the old
 * record with the reloaded one and queues an EGAIS mark status when availability changed. The
 * settings that control sale time restart the sale-time check task when time control is enabled,
 * and ApplyNotificationTerminals merges a terminal selection into the config.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.AllowedDateTimeWeekSalesStrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.NotificationTerminals;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    /// <summary>
    /// Содержит набор операций, выполняемых выбора пунктов кнопок из раздела Крепкий алкоголь > Действия.
    /// </summary>
    public sealed class StrongAlcoholSettingsAndOperations : BaseSettingsAndOperations
    {
        /// <summary>
        /// Dependencies used by this class only. Each member is read through .Value at the point of
        /// use, not when the object is built.
        /// </summary>
        private readonly IStrongAlcoholSettingsAndOperationsDependencies deps;

        /// <summary>
        ///     Основной конструктор класса <see cref="StrongAlcoholSettingsAndOperations" />.<br />
        ///     Создает экземпляр класса со всеми требуемыми объектами.
        /// </summary>
        /// <param name="baseDeps">
        /// All base dependencies that should be used by overridden classes.
        /// </param>
        /// <param name="deps">
        /// All dependencies that will be used by child classes and nested structures.
        /// </param>
        public StrongAlcoholSettingsAndOperations(IBaseSettingsAndOperationsDependencies baseDeps, IStrongAlcoholSettingsAndOperationsDependencies deps) : base(baseDeps)
        {
            // Stored without any checks.
            this.deps = deps;
        }

        /// <summary>
        /// Sets strong alcohol nomenclatures.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetStrongAlcoholNomenclatures)]
        public void SetStrongAlcoholNomenclatures(IViewManager viewManager)
        {
            try
            {
                // Materialised as a list so that cocktail items can be appended to it below.
                var productsInfo = deps.OpenForBottlingDbOperations
                    .Value.GetStrongAlcoholMenuItemProductInfos()
                    .ToList();

                var configService = deps.ConfigService.Value;
                var config = configService.GetConfig();
                // The tech-card cocktail liquor items are added only when IsCocktailsByTechCard is
                // on, so the list sent on holds strong alcohol items alone or those items plus
                // cocktail liquors.
                if (config.IsCocktailsByTechCard)
                    productsInfo.AddRange(deps.OpenForBottlingDbOperations
                        .Value.GetCocktailLiquorMenuItemProductInfos());

                // The combined list and the StrongAlcoholProductsChanged message go to
                // UpdateMenuItemProductInfos together.
                UpdateMenuItemProductInfos(viewManager, productsInfo,
                    UIResources.StrongAlcoholProductsChanged);
            }
            catch (Exception ex)
            {
                // The log records ex.ExceptionMessages(), while the user sees only ex.Message in
                // the popup.
                deps.Log.Value.Error($"Error while SetStrongAlcoholNomenclatures button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Sets fsrar id.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetFsrarId)]
        public void SetFsrarId(IViewManager viewManager)
        {
            try
            {
                // The current FsrarId pre-fills the keyboard and is kept so the log can show the
                // old and new values.
                var fsrarId = deps.ConfigService.Value.GetConfig().FsrarId;
                var inputResult = viewManager.ShowKeyboard(
                    UIResources.EnterFSRARId,
                    fsrarId);
                // Only null counts as a cancel. An empty string is not null, so it would be stored
                // as the new FsrarId.
                if (inputResult == null)
                {
                    deps.Log.Value.Info($"{nameof(SetFsrarId)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // UpdateConfig is keyed by terminal.Id and terminal.IsMainTerminal and applies the
                // lambda to the config it passes in. The snapshot read above is not written back.
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal), actual => actual.FsrarId = inputResult);
                deps.Log.Value.Info($"FsrarId changed from [{fsrarId}] to [{inputResult}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.FSRARIdChanged);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while {nameof(SetFsrarId)} button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Sets utm address.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetUtmAddress)]
        public void SetUtmAddress(IViewManager viewManager)
        {
            try
            {
                // Same pattern as SetFsrarId: the current UtmAddress pre-fills the keyboard and is
                // kept for the log line.
                var utmAddress = deps.ConfigService.Value.GetConfig().UtmAddress;
                var inputResult = viewManager.ShowKeyboard(
                    UIResources.EnterUtmAddress,
                    utmAddress);
                // A null result means the user cancelled. Any non-null text, including an empty
                // one, goes on to be saved.
                if (inputResult == null)
                {
                    deps.Log.Value.Info($"{nameof(SetUtmAddress)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // Only UtmAddress is changed on the config that UpdateConfig provides.
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal), actual => actual.UtmAddress = inputResult);
                deps.Log.Value.Info($"UtmAddress changed from [{utmAddress}] to [{inputResult}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.UtmAddressChanged);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while {nameof(SetUtmAddress)} button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Выбрать Крепкий алкоголь, открытый для розлива.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.OpenForBottling)]
        public void OpenForBottling(IViewManager viewManager)
        {
            try
            {
                // The view model is built without arguments and no result is read after the window
                // closes, so any saving happens inside the window's own logic.
                var viewModel = new OpenForBottlingViewModel();
                deps.WindowsShower.Value.Show(viewModel);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while OpenForBottling button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Opens the strong alcohol leftovers inventory window. As with OpenForBottling, no result
        /// is read here.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.InventariseStrongAlcoholLeftOvers)]
        public void InventariseStrongAlcoholLeftOvers(IViewManager viewManager)
        {
            try
            {
                deps.WindowsShower.Value.Show(new InventarisationViewModel());
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while {nameof(InventariseStrongAlcoholLeftOvers)} button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Изменить объем в спиртной продукции по акцизной марке.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.ChangeExciseStampVolume)]
        public void ChangeExciseStampVolume(IViewManager viewManager)
        {
            try
            {
                // A null stamp is treated as a cancel and ends the operation without changes.
                var exciseStamp = deps.StrongAlcoholOperations.Value.GetEnteredExciseStamp(viewManager);
                if (exciseStamp == null)
                {
                    deps.Log.Value.Info($"{nameof(ChangeExciseStampVolume)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // SingleOrDefault throws if two open-for-bottling records share the stamp. That
                // exception reaches the general catch and shows as an error popup.
                var openForBottlingProducts = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts().ToList();
                var productByExciseStamp = openForBottlingProducts.SingleOrDefault(x => x.ExciseStamp == exciseStamp);
                // The stamp has to belong to a bottle that is currently open for bottling, or
                // nothing can be changed.
                if (productByExciseStamp == null)
                {
                    deps.Log.Value.Error($"Excise stamp not found in open for bottling data: {exciseStamp}");
                    viewManager.ShowErrorPopup(string.Format(UIResources.ExciseStampNotFound, exciseStamp));
                    return;
                }
                deps.Log.Value.Info($"Selected by excise stamp: {exciseStamp}, a product id: {productByExciseStamp.ProductId}, name: {productByExciseStamp.Name}");

                // The candidate products the user may move the stamp to. Null is treated as a
                // cancel.
                var strongAlcoholProducts = deps.StrongAlcoholOperations.Value.GetProductsForExciseStampVolumeChange(viewManager, productByExciseStamp);
                if (strongAlcoholProducts == null)
                {
                    deps.Log.Value.Info($"{nameof(ChangeExciseStampVolume)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // The stamp's current product must be among the candidates so the chooser can
                // preselect it. A missing entry or an empty Guid is reported as "stamp not found".
                var existedProductInNomenclature = strongAlcoholProducts.SingleOrDefault(x => x.ProductId == productByExciseStamp.ProductId);
                if (existedProductInNomenclature == null || existedProductInNomenclature.ProductId == Guid.Empty)
                {
                    deps.Log.Value.Error($"Product linked to excise stamp not found in strong alcohol nomenclature: exciseStamp: {exciseStamp}, product id: {productByExciseStamp.ProductId}, name: {productByExciseStamp.Name}");
                    viewManager.ShowErrorPopup(string.Format(UIResources.ExciseStampNotFound, exciseStamp));
                    return;
                }
                
                // The chooser lists products by Name and starts with the stamp's current product
                // selected.
                var viewModel = new ChooserViewModel<StrongAlcoholProductForBottling>(
                    title: UIResources.SelectProduct,
                    collection: strongAlcoholProducts,
                    displaySelector: i => i.Name,
                    selected: existedProductInNomenclature
                );
                deps.WindowsShower.Value.Show(viewModel);

                // Result is read as soon as Show returns and cast to the product type. Null means
                // the chooser was closed without a choice.
                var chosenProduct = (StrongAlcoholProductForBottling)viewModel.Result;
                if (chosenProduct == null)
                {
                    deps.Log.Value.Info($"{nameof(ChangeExciseStampVolume)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // Moving the stamp to another product needs confirmation only when part of the
                // bottle is already used by cocktails or closed orders. When both are zero, the
                // product changes without asking.
                if (chosenProduct.ProductId != productByExciseStamp.ProductId)
                {
                    deps.Log.Value.Info(
                        $"Chosen another product(Guid: {chosenProduct.ProductId}, Name: {chosenProduct.Name}) than current(Guid: {productByExciseStamp.ProductId}, Name: {productByExciseStamp.Name})");

                    if (productByExciseStamp.CocktailsVolume.GetValueOrDefault() != 0 ||
                        productByExciseStamp.VolumeInClosedOrder.GetValueOrDefault() != 0)
                    {
                        if (!viewManager.ShowYesNoPopup(
                                UIResources.Message,
                                string.Format(UIResources.ChangeExciseStampForAnotherSelectedProduct, productByExciseStamp.Name)))
                        {
                            deps.Log.Value.Info($"{nameof(ChangeExciseStampVolume)}: finished without changes (the user refused to change the product of the excise stamp).");
                            return;
                        }
                    }
                }

                // The stored volume is in litres and is turned into whole millilitres by
                // truncation. For example, 0.75 gives 750, and a null volume gives 0.
                var volumeInMilliliters = (int)(productByExciseStamp.Volume.GetValueOrDefault() * 1000);
                deps.Log.Value.Info($"Current volume in millis: [{volumeInMilliliters}] for product id {productByExciseStamp.ProductId}");

                var enterVolumeText = string.Join(Environment.NewLine,
                                    string.Format(UIResources.CurrentBottleVolume, volumeInMilliliters),
                                    UIResources.EnterExciseStampVolume);

                // A numeric dialog starting at 0. The current volume is shown in the prompt text,
                // not pre-filled.
                var result = viewManager.ShowInputDialog(enterVolumeText, InputDialogTypes.Number, 0);
                // Only a positive number is accepted. Null means cancel, and any other result
                // (zero, negative or a non-number) falls to the last else.
                if (result is NumberInputDialogResult numericResult && numericResult.Number > 0)
                {
                    deps.Log.Value.Info($"Entered volume: {numericResult.Number} for exciseStamp: {productByExciseStamp.ExciseStamp}");

                    // When both the product and the millilitre value are unchanged, nothing is
                    // written, but the user still gets the success message.
                    if (numericResult.Number == volumeInMilliliters &&
                        chosenProduct.ProductId == productByExciseStamp.ProductId)
                    {
                        deps.Log.Value.Info($"No db changes required, products and volumes are equal!");
                        viewManager.ShowOkPopup(UIResources.Message, UIResources.ExciseStampVolumeChangedSuccess);
                        return;
                    }

                    // Millilitres go back to litres as a decimal. For example, 700 becomes 0.7.
                    var volumeInLiters = numericResult.Number / 1000m;

                    // The used amount is the sum of the cocktail volume and the closed-order
                    // volume, both in litres.
                    var currentVolumeWhichIsUsed =
                        productByExciseStamp.CocktailsVolume.GetValueOrDefault() +
                        productByExciseStamp.VolumeInClosedOrder.GetValueOrDefault();

                    deps.Log.Value.Info($"Entered liters: {volumeInLiters}, cocktails volume: {productByExciseStamp.CocktailsVolume.GetValueOrDefault()}, closed order volume: {productByExciseStamp.VolumeInClosedOrder.GetValueOrDefault()}");

                    // The bottle cannot be set below what is already used. For example, entering
                    // 300 ml (0.3) when 0.45 is used offers 450 ml: Yes saves 0.45, No ends the
                    // operation with no change.
                    if (volumeInLiters < currentVolumeWhichIsUsed)
                    {
                        // Truncated to whole millilitres for the prompt only. The full decimal
                        // value is what gets saved.
                        var usedVolumeText = (int)(currentVolumeWhichIsUsed * 1000);
                        if (viewManager.ShowYesNoPopup(UIResources.Message,
                            string.Format(UIResources.EnteredVolumeIsLessThanUsed, usedVolumeText)))
                        {
                            deps.Log.Value.Info($"User selected to enter used volume: {usedVolumeText}");
                            volumeInLiters = currentVolumeWhichIsUsed;
                        }
                        else
                        {
                            deps.Log.Value.Info($"{nameof(ChangeExciseStampVolume)}: finished without changes (the user refused the volume less than used).");
                            return;
                        }
                    }

                    // When the product changed, the new product id and name are written together
                    // with the stamp's volume. Otherwise only the volume is updated.
                    if (chosenProduct.ProductId != productByExciseStamp.ProductId)
                    {
                        deps.Log.Value.Info($"Changing product with excise stamp volume to product id: {chosenProduct.ProductId}, product name: {chosenProduct.Name}, entered liters: {volumeInLiters}");
                        deps.OpenForBottlingDbOperations.Value.ChangeExciseStampVolumeAndProduct(
                            chosenProduct.ProductId, chosenProduct.Name, exciseStamp, volumeInLiters);
                    }
                    else
                    {
                        deps.Log.Value.Info($"Changing excise stamp volume to entered liters: {volumeInLiters}");
                        deps.OpenForBottlingDbOperations.Value.ChangeExciseStampVolume(exciseStamp,
                            volumeInLiters);
                    }

                    // numericResult.Number is the value the user typed. When the volume was raised
                    // to the used amount, the saved volumeInLiters differs from it.
                    deps.Log.Value.Info($"[SUCCESS] ExciseStamp: {productByExciseStamp.ExciseStamp} volume changed to [{numericResult.Number}] ml");
                    // The record read before the write is passed in so the helper can compare
                    // availability before and after the change.
                    SendExciseStampStatusAfterVolumeChange(productByExciseStamp);
                    viewManager.ShowOkPopup(UIResources.Message, UIResources.ExciseStampVolumeChangedSuccess);
                }
                else if (result == null)
                {
                    deps.Log.Value.Info($"{nameof(ChangeExciseStampVolume)}: finished without changes (cancelled by user or nothing selected).");
                }
                else
                {
                    deps.Log.Value.Info($"{nameof(ChangeExciseStampVolume)}: finished without changes (the entered volume is 0 or less).");
                }
            }
            // ошибка из ViewManager'а, просто закрытие окна
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Any other exception is logged and shown. OperationCanceledException is handled
                // by the empty catch just above.
                deps.Log.Value.Error($"Error while ChangeExciseStampVolume button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Called only after a volume write. It queues an EGAIS mark status for the stamp when its
        /// availability flipped. Every failure here is turned into a plugin error message instead
        /// of an exception, so the database change stays in place and the caller still shows its
        /// success popup.
        /// </summary>
        private void SendExciseStampStatusAfterVolumeChange(IOpenForBottlingEntityItem productByExciseStamp)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var fsrarId = config.FsrarId;

                // Without an FsrarId no status is queued, and the user is told through a plugin
                // error message rather than a popup.
                if (string.IsNullOrEmpty(fsrarId))
                {
                    deps.Log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");
                    deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                        UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR, null);
                    return;
                }

                // The record is read again so that the availability check sees the volume just
                // saved. Single throws if the stamp is missing or duplicated, which lands in the
                // catch below.
                var updatedOpenForBottlingProduct = deps.OpenForBottlingDbOperations.Value
                    .GetAllOpenForBottlingProducts().Single(x => x.ExciseStamp == productByExciseStamp.ExciseStamp);

                // The local time of the change is sent with the status.
                var currentDate = DateTime.Now;

                // Availability is compared between the new record and the pre-change snapshot.
                // Only a change in either direction leads to a queued status.
                var containsAvailableVolume = updatedOpenForBottlingProduct.ContainsAvailableVolume();
                var oldContainsAvailableVolume = productByExciseStamp.ContainsAvailableVolume();

                var exciseStampIsSentToServer = false;
                // false to true queues Available, and true to false queues
                // MovedToProductionInCookingRoom. When availability did not change, nothing is
                // queued and the sent flag is left alone.
                if (containsAvailableVolume && !oldContainsAvailableVolume)
                {
                    deps.Log.Value.Info($"Sending to server excise stamps status {ExciseStatus.Available} data");
                    // Each tuple holds the stamp, the FSRAR id, the status and the time. One tuple
                    // is queued for this stamp.
                    deps.PluginOperations.Value.AddEgaisMarkStatusIntoQueue(new[]
                    {
                        (productByExciseStamp.ExciseStamp, fsrarId, ExciseStatus.Available, currentDate)
                    });
                    exciseStampIsSentToServer = true;
                }
                else if (!containsAvailableVolume && oldContainsAvailableVolume)
                {
                    deps.Log.Value.Info($"Sending to server excise stamps status {ExciseStatus.MovedToProductionInCookingRoom} data");
                    deps.PluginOperations.Value.AddEgaisMarkStatusIntoQueue(new[]
                    {
                        (productByExciseStamp.ExciseStamp, fsrarId,
                            ExciseStatus.MovedToProductionInCookingRoom, currentDate)
                    });
                    exciseStampIsSentToServer = true;
                }

                // The local IsSentToServer flag for the stamp is set to true only when a status
                // was added to the queue above.
                if (exciseStampIsSentToServer)
                {
                    deps.Log.Value.Info($"Successfully sent to server. Updating local db: {productByExciseStamp.ExciseStamp}.");
                    deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(
                        new List<string>() { productByExciseStamp.ExciseStamp }, true);
                    deps.Log.Value.Info($"Successfully updated local db");
                }
            }
            catch (Exception ex)
            {
                // The exception object goes to the log, and the user gets a generic could-not-send
                // message through the plugin.
                deps.Log.Value.Error($"Error while {nameof(ChangeExciseStampVolume)}.", ex);
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation,
                    UIResources.CouldNotSendExciseStatusData, null);
            }
        }

        /// <summary>
        /// Set work time strong alcohol sale.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetStrongAlcoholSaleTimeInterval)]
        public void SetStrongAlcoholSaleTimeInterval(IViewManager viewManager)
        {
            try
            {
                var configService = deps.ConfigService.Value;
                var config = configService.GetConfig();
                // The current weekly intervals pre-fill the editor and serve as the "from" part of
                // the log message.
                var existedAllowedSales = config.GetAllowedTimeSpanWeekSalesStrongAlcohol();
                var viewModel = new AllowedDateTimeWeekSalesStrongAlcoholViewModel(existedAllowedSales);
                deps.WindowsShower.Value.Show(viewModel);
                // A null Result means the editor was closed without saving.
                if (viewModel.Result == null)
                {
                    deps.Log.Value.Info($"{nameof(SetStrongAlcoholSaleTimeInterval)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // Filled inside the UpdateConfig lambda, so it reflects the config that was
                // actually updated, not the earlier snapshot.
                var isSaleByTimeControl = false;
                configService.UpdateConfig((terminal.Id, terminal.IsMainTerminal), actual =>
                {
                    actual.SetAllowedTimeWeekSalesStrongAlcohol(viewModel.Result);
                    // Read after the new intervals are set on the same config object.
                    isSaleByTimeControl = actual.IsNeedStrongAlcoholSaleByTimeControl;
                });
                // Both the old and the new intervals are written out per day of the week, so the
                // log shows the full before and after schedule.
                var message =
                    $"AllowedTimeWeekSalesStrongAlcohol changed from\n" +
                    $"{AllowedTimeSpanWeekSalesStrongAlcoholHelper.GetStringValueForAllDaysOfWeek(existedAllowedSales)}\nto\n" +
                    $"{AllowedTimeSpanWeekSalesStrongAlcoholHelper.GetStringValueForAllDaysOfWeek(viewModel.Result)}";
                deps.Log.Value.Info(message);

                // The sale-time check task is started again only when time control is enabled, so
                // the new intervals take effect.
                if (isSaleByTimeControl)
                    deps.StrongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();

                viewManager.ShowOkPopup(UIResources.SaleByTime, UIResources.SavedSaleInterval);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetStrongAlcoholSaleTimeInterval button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Set notification time interval
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetNotificationTime)]
        public void SetNotificationTime(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                // The user enters a number between 1 and 240, starting from the current value.
                // When TryInputNumberInRange returns false, the method ends with nothing saved.
                if (!TryInputNumberInRange(viewManager, UIResources.SetNotificationInterval,
                        config.SaleTimeNotificationInMinutes, 1, 240,
                        out var notificationIntervalNumber))
                    return;

                // Set inside the lambda from the updated config, then used to decide whether the
                // check task starts again.
                var isSaleByTimeControl = false;
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal), actual =>
                {
                    actual.SaleTimeNotificationInMinutes = notificationIntervalNumber;
                    isSaleByTimeControl = actual.IsNeedStrongAlcoholSaleByTimeControl;
                });
                deps.Log.Value.Info($"Set notification interval: {notificationIntervalNumber}");

                // The check task starts again so that the new notification interval is used.
                if (isSaleByTimeControl)
                    deps.StrongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();

                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.SavedNotificationInterval, notificationIntervalNumber));
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetNotificationTime button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Set notification display periodicity
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetNotificationDisplayPeriodicity)]
        public void SetNotificationDisplayPeriodicity(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                // Same bounds of 1 and 240 as the notification interval, starting from the current
                // periodicity.
                if (!TryInputNumberInRange(viewManager, UIResources.SetNotificationPeriodicity,
                        config.SaleTimeNotificationPeriodicityInMinutes, 1, 240,
                        out var notificationPeriodicityNumber))
                    return;

                // The check uses the config read before the input. For example, with an interval
                // of 30 and an entered periodicity of 45, the user is asked to confirm. Yes saves
                // 45 anyway, and No keeps the old value.
                if (notificationPeriodicityNumber > config.GetSaleTimeNotificationInMinutes())
                {
                    if (!viewManager.ShowYesNoPopup(UIResources.Message,
                            string.Format(UIResources.ShowNotificationPeriodicityOutOfNotificationInterval,
                                notificationPeriodicityNumber)))
                    {
                        deps.Log.Value.Info($"Notification periodicity [{notificationPeriodicityNumber}] exceeds notification interval [{config.GetSaleTimeNotificationInMinutes()}], user declined, value not changed.");
                        return;
                    }
                }

                // Captured from the updated config to decide whether the check task starts again.
                var isSaleByTimeControl = false;
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal), actual =>
                {
                    actual.SaleTimeNotificationPeriodicityInMinutes = notificationPeriodicityNumber;
                    isSaleByTimeControl = actual.IsNeedStrongAlcoholSaleByTimeControl;
                });
                deps.Log.Value.Info($"Set notification periodicity: {notificationPeriodicityNumber}");

                // The check task starts again so the new periodicity takes effect.
                if (isSaleByTimeControl)
                    deps.StrongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();

                viewManager.ShowOkPopup(UIResources.Message,
                    string.Format(UIResources.SavedSetNotificationPeriodicity, notificationPeriodicityNumber));
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetNotificationDisplayPeriodicity button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Set volume notification periodicity in minutes
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetVolumeNotificationPeriodicityInMinutes)]
        public void SetVolumeNotificationPeriodicityInMinutes(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                // Kept so the log can show the old and new values.
                var currentInterval = config.VolumeNotificationPeriodicityInMinutes;

                // This setting uses bounds of 1 and 60, narrower than the 240 limit of the
                // sale-time notification settings.
                if (!TryInputNumberInRange(viewManager, UIResources.VolumeNotificationInterval,
                        currentInterval, 1, 60,
                        out var periodicity))
                    return;

                // Only this field is updated, and unlike the sale-time settings no check task is
                // started again here.
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual => actual.VolumeNotificationPeriodicityInMinutes = periodicity);
                deps.Log.Value.Info($"VolumeNotificationPeriodicityInMinutes changed from [{currentInterval}] to [{periodicity}].");
                viewManager.ShowOkPopup(UIResources.Message,
                    string.Format(UIResources.VolumeCheckIntervalSet, periodicity));
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while setting volume notification periodicity: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        /// <summary>
        /// Applies notification terminal selection to config.
        /// Returns true if all terminals were auto-enabled due to empty selection with notifications enabled.
        /// </summary>
        internal static bool ApplyNotificationTerminals(
            Config actual,
            bool isAllTerminalsSelected,
            IEnumerable<TerminalConfigModel> windowTerminals)
        {
            // The window's all-terminals flag is stored first. The fallback below may still turn
            // it on.
            actual.IsAllTerminalsSelected = isAllTerminalsSelected;
            // A config with no terminal list takes the window's list as a new list.
            if (actual.Terminals is null)
                actual.Terminals = windowTerminals.ToList();
            else
            {
                // With an existing list, only IsEnabled is copied onto terminals with a matching
                // Id. Window terminals unknown to the config are ignored, and config terminals
                // missing from the window keep their state.
                foreach (var windowTerminal in windowTerminals)
                {
                    var configTerminal = actual.Terminals.FirstOrDefault(t => t.Id == windowTerminal.Id);
                    if (configTerminal != null)
                        configTerminal.IsEnabled = windowTerminal.IsEnabled;
                }
            }

            // Returns false with no further change when volume notifications are off, all
            // terminals are selected, or at least one terminal is enabled.
            if (!actual.IsUseVolumeNotifications ||
                actual.IsAllTerminalsSelected ||
                actual.Terminals.Exists(t => t.IsEnabled))
                return false;

            // Otherwise notifications would reach no terminal, so all are turned on. For example,
            // with notifications on and three disabled terminals, all three become enabled and
            // true is returned. With an empty list, only the flag is set and true is still
            // returned.
            actual.IsAllTerminalsSelected = true;
            actual.Terminals.ForEach(t => t.IsEnabled = true);
            return true;
        }

        /// <summary>
        /// Shows the notification terminal selection window and saves the result into the config
        /// through ApplyNotificationTerminals.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.ConfigureNotificationTerminals)]
        public void ConfigureNotificationTerminals(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                // A null terminal list in the config becomes an empty collection. This collection
                // is both shown in the window and later passed to ApplyNotificationTerminals as
                // the window's terminals.
                var configTerminals = new ObservableCollection<TerminalConfigModel>(
                    config.Terminals ?? new List<TerminalConfigModel>());

                var viewModel = new NotificationTerminalsViewModel(
                    config.IsAllTerminalsSelected,
                    configTerminals,
                    config.IsUseVolumeNotifications);
                deps.WindowsShower.Value.Show(viewModel);

                // Covers both null and false, so any close without confirmation ends the method
                // with nothing saved.
                if (viewModel.Result is not true)
                {
                    deps.Log.Value.Info($"{nameof(ConfigureNotificationTerminals)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                var isAllTerminalsEnabledAutomatically = false;
                var savedIsAllTerminalsSelected = false;
                var savedEnabledTerminals = string.Empty;

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal), actual =>
                {
                    // The return value records whether the fallback enabled every terminal, so the
                    // user can be told after the config is saved.
                    isAllTerminalsEnabledAutomatically = ApplyNotificationTerminals(
                        actual,
                        viewModel.IsAllTerminalsSelected,
                        configTerminals);

                    // Read inside the lambda after the merge, so the log shows the values as
                    // saved, including any automatic enabling.
                    savedIsAllTerminalsSelected = actual.IsAllTerminalsSelected;
                    savedEnabledTerminals = string.Join(", ", actual.Terminals.Where(t => t.IsEnabled).Select(t => t.Name));
                });

                // The automatic enabling is reported as a plugin notification in addition to the
                // log entry.
                if (isAllTerminalsEnabledAutomatically)
                {
                    deps.Log.Value.Info("IsUseVolumeNotifications is enabled but no active terminals selected. All terminals are enabled automatically.");
                    deps.PluginOperations.Value.AddNotificationMessage(
                        UIResources.AllTerminalsEnabledAutomatically,
                        UIResources.NotificationPluginName);
                }

                deps.Log.Value.Info($"Notification terminals settings saved. " +
                                    $"IsAllTerminalsSelected: {savedIsAllTerminalsSelected}, " +
                                    $"Enabled terminals: {savedEnabledTerminals}");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.NotificationsSettingsSaved);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ConfigureNotificationTerminals button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }
    }
}
