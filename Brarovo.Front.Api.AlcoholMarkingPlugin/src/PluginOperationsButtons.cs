/*
 * Adds one entry to the host's plugins menu and, when it is pressed, runs the alcohol-marking
 * settings window in a loop. Each time the window closes it may name an operation; that operation
 * is looked up in a table of handlers from the injected dependency groups and run with the
 * caller's view manager, then the config is refreshed and the window reopens. Chooser methods
 * build lists of caption/action pairs, show them in a chooser popup and invoke the picked action.
 * Toggle methods read the config, ask for confirmation, write the inverted flag for this terminal,
 * log the change and report it. The dependency bundle and the terminal settings are captured once
 * in the constructor and shared by every method; Dispose releases the menu registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reactive.Disposables;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    /// <summary>
    /// Handler methods all take the view manager the host passed to the menu callback, so every
    /// popup they open uses that same UI context.
    /// </summary>
    public sealed class PluginOperationsButtons : IDisposable
    {
        /// <summary>
        /// Holds the disposable returned by the menu registration; disposing the composite in
        /// Dispose disposes that registration too.
        /// </summary>
        private readonly CompositeDisposable subscriptions;
        /// <summary>
        /// Supplies every service used here: config, log, windows, the tap database and the grouped
        /// setting and operation handlers.
        /// </summary>
        private readonly IPluginOperationsButtonsDependencies deps;
        /// <summary>
        /// Read once in the constructor. Its Id and IsMainTerminal form the key passed to every
        /// UpdateConfig and TryUpdateConfig call, so each toggle writes the config of the terminal
        /// that was current when this object was built.
        /// </summary>
        private readonly Brarovo.Front.Api.Data.Organization.IHostTerminalSettings terminal;

        /// <summary>
        /// Needs deps.PluginOperations to be usable at construction time, because both the terminal
        /// settings and the menu registration are obtained here rather than on first use.
        /// </summary>
        public PluginOperationsButtons(IPluginOperationsButtonsDependencies deps)
        {
            this.deps = deps;
            this.terminal = deps.PluginOperations.Value.GetHostTerminalSettings();

            // The host callback receives a tuple; only Item1, the view manager, is used. It is
            // forwarded so that the settings loop and every popup it opens share it.
            subscriptions = new CompositeDisposable
            {
                deps.PluginOperations.Value.AddButtonToPluginsMenu(UIResources.AlcoholMarkingPluginSettings,
                    (x) => ShowSettingsAndOperations(x.Item1)),
            };
        }

        /// <summary>
        /// Runs the settings window until the user closes it without choosing an operation.
        /// Example: the user picks AddTap, so the window closes with FunctionToCallAfterCloseWindow
        /// set to AddTap. The mapped handler runs, the field is reset, the view model is reloaded
        /// from config and the window opens again; closing it with nothing chosen then ends the
        /// loop.
        /// </summary>
        private void ShowSettingsAndOperations(Api.UI.IViewManager viewManager)
        {
            try
            {
                // Logged once per button press, not once per loop iteration.
                deps.Log.Value.Info($"Pressed \"{UIResources.AlcoholMarkingPluginSettings}\".");

                // One view model is reused across all iterations, so anything it holds between
                // openings carries over, while the settings it shows are refreshed through
                // UpdateSettings after each operation.
                var viewModel = new PluginSettingsViewModel();

                // Built fresh on each press, with the method groups bound to the dependency
                // objects as they are now. The indexer-style initializer assigns rather than adds,
                // so a key listed twice keeps the last handler instead of throwing. Enum values
                // the window can return but that are absent here fall into the not-found branch
                // below.
                var functionMapping = new Dictionary<SettingsAndOperationsEnum, Action<Api.UI.IViewManager>>
                {
                    [SettingsAndOperationsEnum.LoadAlcoholProducts] = deps.CommonSettingsAndOperations.LoadAlcoholProducts,
                    [SettingsAndOperationsEnum.SetPeriodMinutesSyncNomenclature] = deps.CommonSettingsAndOperations.SetPeriodMinutesSyncNomenclature,

                    [SettingsAndOperationsEnum.ShowDraftBeerDocuments] = deps.LightAlcoholSettingsAndOperations.ShowDraftBeerDocuments,
                    [SettingsAndOperationsEnum.ShowTapInfo] = deps.LightAlcoholSettingsAndOperations.ShowTapInfo,
                    [SettingsAndOperationsEnum.ConnectingKegToTap] = deps.LightAlcoholSettingsAndOperations.ConnectingKegToTap,
                    [SettingsAndOperationsEnum.DisconnectingKegFromTap] = deps.LightAlcoholSettingsAndOperations.DisconnectingKegFromTap,
                    [SettingsAndOperationsEnum.AddTap] = deps.LightAlcoholSettingsAndOperations.AddTap,
                    [SettingsAndOperationsEnum.RemoveTap] = deps.LightAlcoholSettingsAndOperations.RemoveTap,
                    [SettingsAndOperationsEnum.EditTap] = deps.LightAlcoholSettingsAndOperations.EditTap,
                    [SettingsAndOperationsEnum.SetNomenclaturesVersionWithLoadTTK] = deps.LightAlcoholSettingsAndOperations.SetNomenclaturesVersionWithLoadTTK,
                    [SettingsAndOperationsEnum.SetChestnyZnakInn] = deps.LightAlcoholSettingsAndOperations.SetChestnyZnakInn,
                    [SettingsAndOperationsEnum.SetChestnyZnakKpp] = deps.LightAlcoholSettingsAndOperations.SetChestnyZnakKpp,
                    [SettingsAndOperationsEnum.SetFiasId] = deps.LightAlcoholSettingsAndOperations.SetFiasId,
                    [SettingsAndOperationsEnum.SetCertificateName] = deps.LightAlcoholSettingsAndOperations.SetCertificateName,
                    [SettingsAndOperationsEnum.SetPeriodMinutesChestnyZnakDataExchange] = deps.LightAlcoholSettingsAndOperations.SetPeriodMinutesChestnyZnakDataExchange,
                    [SettingsAndOperationsEnum.SetStorageDaysLimit] = deps.LightAlcoholSettingsAndOperations.SetStorageDaysLimit,
                    [SettingsAndOperationsEnum.SetChestnyZnakAddressV3] = deps.LightAlcoholSettingsAndOperations.SetChestnyZnakAddressV3,
                    [SettingsAndOperationsEnum.SetChestnyZnakAddressV4] = deps.LightAlcoholSettingsAndOperations.SetChestnyZnakAddressV4,
                    [SettingsAndOperationsEnum.SetRoundingDiscount] = deps.LightAlcoholSettingsAndOperations.SetRoundingDiscount,

                    [SettingsAndOperationsEnum.SetKegNomenclatures] = deps.LightAlcoholSettingsAndOperations.SetKegNomenclatures,
                    [SettingsAndOperationsEnum.ShowAmountOperations] = deps.LightAlcoholSettingsAndOperations.ShowAmountOperations,

                    [SettingsAndOperationsEnum.ShowPackedBeerMarkSalesInfo] = deps.LightAlcoholSettingsAndOperations.ShowPackedBeerMarkSalesInfo,

                    [SettingsAndOperationsEnum.SetIsSendPackedBeerEgaisWriteOffActs] = deps.LightAlcoholSettingsAndOperations.SetIsSendPackedBeerEgaisWriteOffActs,
                    [SettingsAndOperationsEnum.SetIsSendKegBeerEgaisWriteOffActs] = deps.LightAlcoholSettingsAndOperations.SetIsSendKegBeerEgaisWriteOffActs,

                    [SettingsAndOperationsEnum.SetPackedBeerNomenclatures] = deps.LightAlcoholSettingsAndOperations.SetPackedBeerNomenclatures,

                    [SettingsAndOperationsEnum.ShowCommonMarkSalesInfo] = deps.MarkSettingsAndOperations.ShowCommonMarkSalesInfo,

                    [SettingsAndOperationsEnum.Withdrawal] = deps.MarkSettingsAndOperations.Withdrawal,
                    [SettingsAndOperationsEnum.SetChestnyZnakInnCommonMark] = deps.MarkSettingsAndOperations.SetChestnyZnakInnCommonMark,
                    [SettingsAndOperationsEnum.SetCertificateNameCommonMark] = deps.MarkSettingsAndOperations.SetCertificateNameCommonMark,
                    [SettingsAndOperationsEnum.ShowWithdrawalDocuments] = deps.MarkSettingsAndOperations.ShowWithdrawalDocuments,

                    [SettingsAndOperationsEnum.SetStrongAlcoholNomenclatures] = deps.StrongAlcoholSettingsAndOperations.SetStrongAlcoholNomenclatures,
                    [SettingsAndOperationsEnum.SetFsrarId] = deps.StrongAlcoholSettingsAndOperations.SetFsrarId,
                    [SettingsAndOperationsEnum.SetUtmAddress] = deps.StrongAlcoholSettingsAndOperations.SetUtmAddress,
                    [SettingsAndOperationsEnum.OpenForBottling] = deps.StrongAlcoholSettingsAndOperations.OpenForBottling,
                    [SettingsAndOperationsEnum.InventariseStrongAlcoholLeftOvers] = deps.StrongAlcoholSettingsAndOperations.InventariseStrongAlcoholLeftOvers,
                    [SettingsAndOperationsEnum.ChangeExciseStampVolume] = deps.StrongAlcoholSettingsAndOperations.ChangeExciseStampVolume,
                    [SettingsAndOperationsEnum.SetStrongAlcoholSaleTimeInterval] = deps.StrongAlcoholSettingsAndOperations.SetStrongAlcoholSaleTimeInterval,

                    [SettingsAndOperationsEnum.SetNotificationTime] = deps.StrongAlcoholSettingsAndOperations.SetNotificationTime,
                    [SettingsAndOperationsEnum.SetNotificationDisplayPeriodicity] = deps.StrongAlcoholSettingsAndOperations.SetNotificationDisplayPeriodicity,
                    [SettingsAndOperationsEnum.SetVolumeNotificationPeriodicityInMinutes] = deps.StrongAlcoholSettingsAndOperations.SetVolumeNotificationPeriodicityInMinutes,
                    [SettingsAndOperationsEnum.ConfigureNotificationTerminals] = deps.StrongAlcoholSettingsAndOperations.ConfigureNotificationTerminals,
                };

                // The loop exits only by return (nothing chosen, or an unknown operation) or by an
                // exception reaching the catch.
                while (true)
                {
                    // The window writes the picked operation into the view model; the value is
                    // inspected only after Show returns.
                    deps.WindowsShower.Value.Show(viewModel);
                    // Null means no operation was picked, which is the normal way out of the loop.
                    if (viewModel.FunctionToCallAfterCloseWindow is null) return;

                    // An enum value with no entry in the table is treated as an error. It is
                    // logged and shown, and the loop stops instead of reopening the window.
                    if (!functionMapping.TryGetValue(viewModel.FunctionToCallAfterCloseWindow.Value, out var function))
                    {
                        deps.Log.Value.Error(string.Format(UIResources.OperationNotFoundFormat, viewModel.FunctionToCallAfterCloseWindow));
                        // The same formatted text goes to the log and to the popup.
                        viewManager.ShowErrorPopup(string.Format(UIResources.OperationNotFoundFormat, viewModel.FunctionToCallAfterCloseWindow), null);
                        return;
                    }

                    // The handler runs after the settings window has closed and receives the
                    // host's view manager, so any popups it opens appear while the settings window
                    // is closed.
                    function(viewManager);
                    // Reset before the next Show. Without it, a window closed with no choice would
                    // still carry the old value and the previous handler would run again.
                    viewModel.FunctionToCallAfterCloseWindow = null;
                    // Reloads the config after the handler, so a setting it has just changed is
                    // visible when the window reopens.
                    viewModel.UpdateSettings(deps.ConfigService.Value.GetConfig());
                }
            }
            catch (Exception ex)
            {
                // Any exception from the window or from a handler ends the whole loop, not just
                // the current operation. The ExceptionMessages output goes to the log, while the
                // popup shows only ex.Message.
                deps.Log.Value.Error($"Error while ShowSettingsAndOperations button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Shows a three-entry chooser for packed beer: the nomenclature setter, a use/don't-use
        /// toggle and a nested settings chooser.
        /// </summary>
        private void ShowPackedBeerAlcoholOperations(Api.UI.IViewManager viewManager)
        {
            // The config is read once, before the list is built, and only to pick the toggle's
            // caption.
            var config = deps.ConfigService.Value.GetConfig();

            // Each entry pairs a button caption with the action to run. The toggle's caption names
            // the opposite of the current state: with IsUsePackedBeer true, the button reads
            // IsNotUsePackedBeer.
            var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>
            {
                (UIResources.Nomenclature, deps.LightAlcoholSettingsAndOperations.SetPackedBeerNomenclatures),
                (config.IsUsePackedBeer ? UIResources.IsNotUsePackedBeer : UIResources.IsUsePackedBeer, SetIsUsePackedBeer),
                (UIResources.ButtonSettingsTitle, ShowPackedBeerSettings),
            };

            // The first entry is passed as the default selection. The ?. skips the call when the
            // chooser yields an entry with no action, such as a default tuple; otherwise the
            // chosen action runs with the same view manager. Every chooser method below ends with
            // this same step.
            viewManager.ShowChooserPopup(UIResources.PackedBeerAlcohol, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                ?.Invoke(viewManager);
        }

        /// <summary>
        /// Chooser for loading nomenclature: the auto-sync toggle, a manual load, the sync period
        /// and the products-without-dishes toggle. Two of the captions depend on the current
        /// config.
        /// </summary>
        private void LoadAlcoholNomenclatureOperations(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.LoadAlcoholNomenclature}\".");

                var config = deps.ConfigService.Value.GetConfig();

                // List order is button order. Both toggles name the action a press will perform,
                // so their captions change as the config changes between openings.
                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>
                {
                    (config.IsAutoSyncNomenclature ?
                        UIResources.IsNotAutoSyncNomenclature : UIResources.IsAutoSyncNomenclature, SetIsAutoSyncNomenclature),
                    (UIResources.Load, deps.CommonSettingsAndOperations.LoadAlcoholProducts),
                    (UIResources.PeriodMinutesSyncNomenclature, deps.CommonSettingsAndOperations.SetPeriodMinutesSyncNomenclature),
                    (config.IsShowProductsWithoutDishes ?
                        UIResources.IsNotShowProductsWithoutDishes : UIResources.IsShowProductsWithoutDishes, SetIsShowProductsWithoutDishes),
                };

                // The auto-sync toggle, as the first entry, is the default selection.
                viewManager.ShowChooserPopup(UIResources.LoadAlcoholNomenclature, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                // An exception from the chosen action also lands here, because the action is
                // invoked inside this try block.
                deps.Log.Value.Error($"Error while LoadAlcoholNomenclatureOperations button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Settings chooser for packed beer. Only the EGAIS write-off acts toggle is unconditional;
        /// the cheques view and the FSRAR id entry are added only while
        /// IsSendPackedBeerEgaisWriteOffActs is true, so with the flag false the chooser holds a
        /// single button.
        /// </summary>
        private void ShowPackedBeerSettings(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.ButtonSettingsTitle}\" PackedBeer.");

                var config = deps.ConfigService.Value.GetConfig();

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>();

                // This entry is always added, which keeps the list non-empty for the First()
                // default below.
                AddActionToListIfNeed(functionsList, config.IsSendPackedBeerEgaisWriteOffActs
                        ? UIResources.IsNotSendPackedBeerEgaisWriteOffActs : UIResources.IsSendPackedBeerEgaisWriteOffActs,
                    deps.LightAlcoholSettingsAndOperations.SetIsSendPackedBeerEgaisWriteOffActs);
                // The cheques view and the FSRAR id entry share one condition, so they appear or
                // disappear together.
                AddActionToListIfNeed(functionsList, UIResources.Cheques, deps.LightAlcoholSettingsAndOperations.ShowPackedBeerMarkSalesInfo,
                    config.IsSendPackedBeerEgaisWriteOffActs);
                AddActionToListIfNeed(functionsList, UIResources.FSRARId, deps.StrongAlcoholSettingsAndOperations.SetFsrarId,
                    config.IsSendPackedBeerEgaisWriteOffActs);

                viewManager.ShowChooserPopup(UIResources.ChestnyZnakSettingsTitle, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowPackedBeerSettings button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Appends the (caption, action) pair only when needToAdd is true. The default of true lets
        /// unconditional entries use the same call as conditional ones, and the order of the calls
        /// decides the button order.
        /// </summary>
        private void AddActionToListIfNeed(ICollection<(string actionName, Action<Api.UI.IViewManager> function)> list, string name, Action<Api.UI.IViewManager> action, bool needToAdd = true)
        {
            if (needToAdd) list.Add((name, action));
        }

        /// <summary>
        /// Toggle for automatic nomenclature sync. The other Set toggles repeat the same steps:
        /// read the config, log the caption of the pressed button, ask for confirmation worded for
        /// the direction of the change, write the inverse of the value read, log old and new
        /// values, and confirm with a popup.
        /// </summary>
        public void SetIsAutoSyncNomenclature(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsAutoSyncNomenclature ?
                    UIResources.IsNotAutoSyncNomenclature : UIResources.IsAutoSyncNomenclature;

                // The logged caption is the one the pressed button showed, since it is derived
                // from the same flag.
                deps.Log.Value.Info($"Pressed \"{caption}\".");

                // Captured before the dialog, so the write, the log and the result message all
                // refer to the value the user saw.
                var oldValue = config.IsAutoSyncNomenclature;

                // If the user declines, ShowOkCancelPopup returns false and the config is left
                // untouched.
                if (!viewManager.ShowOkCancelPopup(UIResources.AutoSyncNomenclature,
                    oldValue ? UIResources.ConfirmationChangeIsNotAutoSyncNomenclature : UIResources.ConfirmationChangeIsAutoSyncNomenclature))
                {
                    deps.Log.Value.Info($"{nameof(SetIsAutoSyncNomenclature)}: cancelled by user, value not changed.");
                    return;
                }

                // The delegate sets !oldValue rather than inverting the stored value, so if the
                // flag changed while the dialog was open the result is still the state the user
                // confirmed. Example: the user sees false and confirms, but the stored value has
                // meanwhile become true; it is written as true, not flipped to false.
                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsAutoSyncNomenclature = !oldValue; }
                );

                deps.Log.Value.Info($"IsAutoSyncNomenclature changed from [{oldValue}] to [{!oldValue}].");

                // The message is chosen by the new value: when !oldValue is true, the popup
                // reports that auto-sync was turned on.
                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.IsAutoSyncNomenclatureChanged : UIResources.NotIsAutoSyncNomenclatureChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsAutoSyncNomenclature button: {ex.ExceptionMessages()}");
                // ShowErrorPopup receives only the top-level message; the ExceptionMessages output
                // goes to the log.
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for IsShowProductsWithoutDishes, using the same confirm-then-write steps as
        /// SetIsAutoSyncNomenclature.
        /// </summary>
        public void SetIsShowProductsWithoutDishes(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsShowProductsWithoutDishes ?
                    UIResources.IsNotShowProductsWithoutDishes : UIResources.IsShowProductsWithoutDishes;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsShowProductsWithoutDishes;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsShowProductsWithoutDishes,
                    oldValue ? UIResources.ConfirmationChangeIsNotShowProductsWithoutDishes : UIResources.ConfirmationChangeIsShowProductsWithoutDishes))
                {
                    deps.Log.Value.Info($"{nameof(SetIsShowProductsWithoutDishes)}: cancelled by user, value not changed.");
                    return;
                }

                // Writes the flag under this terminal's Id and main-terminal marker, the key
                // captured in the constructor.
                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsShowProductsWithoutDishes = !oldValue; }
                );

                // Logged only after UpdateConfig returns, so an exception from the write skips
                // this line and goes straight to the catch.
                deps.Log.Value.Info($"IsShowProductsWithoutDishes changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.IsShowProductsWithoutDishesChanged : UIResources.NotIsShowProductsWithoutDishesChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsShowProductsWithoutDishes button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Chooser for keg beer: the use toggle, connecting a keg to a tap, the draft beer
        /// documents, and the nested settings chooser.
        /// </summary>
        private void ShowDraftBeerOperations(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.KegAlcohol}\".");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>
                {
                    ( deps.ConfigService.Value.GetConfig().IsUseDraughtBeer ?
                        UIResources.IsNotUseDraughtBeer : UIResources.IsUseDraughtBeer, SetIsUseDraughtBeer),
                    (UIResources.ConnectKegToTap, deps.LightAlcoholSettingsAndOperations.ConnectingKegToTap),
                    (UIResources.ButtonDraftBeerDocumentsTitle, deps.LightAlcoholSettingsAndOperations.ShowDraftBeerDocuments),
                    (UIResources.ButtonSettingsTitle, ShowDraftBeerSettings),
                };

                viewManager.ShowChooserPopup(UIResources.KegAlcohol, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowDraftBeerOperations button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Tap chooser whose entries depend on whether any tap exists. Example: with no taps,
        /// isAnyTap is false and only the add-tap button is listed. Once a tap exists, disconnect,
        /// add, remove, edit and info all appear, in that order.
        /// </summary>
        private void ShowTapOperations(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.TapOperationsTitle}\".");

                // Any() stops at the first tap, so this checks only whether a tap exists, not how
                // many there are.
                bool isAnyTap = deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps().Any();

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>();

                AddActionToListIfNeed(functionsList, UIResources.TapOperationDisconnectingKegFromTap, deps.LightAlcoholSettingsAndOperations.DisconnectingKegFromTap, isAnyTap);
                // Added unconditionally, which guarantees the list is never empty when First()
                // picks the default entry.
                AddActionToListIfNeed(functionsList, UIResources.TapOperationAddTap, deps.LightAlcoholSettingsAndOperations.AddTap);
                AddActionToListIfNeed(functionsList, UIResources.TapOperationRemoveTap, deps.LightAlcoholSettingsAndOperations.RemoveTap, isAnyTap);
                AddActionToListIfNeed(functionsList, UIResources.TapOperationEditTap, deps.LightAlcoholSettingsAndOperations.EditTap, isAnyTap);
                // Tap info is hidden along with the other tap-specific actions when no tap exists.
                AddActionToListIfNeed(functionsList, UIResources.TapsInfo, deps.LightAlcoholSettingsAndOperations.ShowTapInfo, isAnyTap);

                viewManager.ShowChooserPopup(UIResources.TapOperationsTitle, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowTapOperations button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Settings chooser for keg beer. Which entries appear depends on UseVersionWithLoadTTK,
        /// IsDiscountUseForRounding and IsSendKegBeerEgaisWriteOffActs. The config is re-read
        /// through GetConfig for each condition rather than held in a local.
        /// </summary>
        private void ShowDraftBeerSettings(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.ButtonSettingsTitle}\" DraftBeer.");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>();

                // Settings info is always added first, so it is the default selection.
                AddActionToListIfNeed(functionsList, UIResources.SettingsInfoTitle, ShowDraughtBeerSettingsInfo);
                // Two entries share this caption but have opposite conditions, so for a given
                // config exactly one nomenclature action is listed: SetKegNomenclatures without
                // the TTK version, SetNomenclaturesVersionWithLoadTTK with it.
                AddActionToListIfNeed(functionsList, UIResources.ChestnyZnakSettingsSetNomenclatures, deps.LightAlcoholSettingsAndOperations.SetKegNomenclatures,
                    !deps.ConfigService.Value.GetConfig().UseVersionWithLoadTTK);
                AddActionToListIfNeed(functionsList, UIResources.ChestnyZnakSettingsSetNomenclatures, deps.LightAlcoholSettingsAndOperations.SetNomenclaturesVersionWithLoadTTK,
                    deps.ConfigService.Value.GetConfig().UseVersionWithLoadTTK);
                AddActionToListIfNeed(functionsList, UIResources.TapOperationsTitle, ShowTapOperations);
                // Amount operations are offered only when the TTK version is off.
                AddActionToListIfNeed(functionsList, UIResources.AmountOperationsTitle, deps.LightAlcoholSettingsAndOperations.ShowAmountOperations,
                    !deps.ConfigService.Value.GetConfig().UseVersionWithLoadTTK);
                AddActionToListIfNeed(functionsList, UIResources.Inn, deps.LightAlcoholSettingsAndOperations.SetChestnyZnakInn);
                AddActionToListIfNeed(functionsList, UIResources.Kpp, deps.LightAlcoholSettingsAndOperations.SetChestnyZnakKpp);
                AddActionToListIfNeed(functionsList, UIResources.FiasId, deps.LightAlcoholSettingsAndOperations.SetFiasId);
                AddActionToListIfNeed(functionsList, UIResources.Certificate, deps.LightAlcoholSettingsAndOperations.SetCertificateName);
                AddActionToListIfNeed(functionsList, UIResources.ChestnyZnakDataExchangePeriodMinutes, deps.LightAlcoholSettingsAndOperations.SetPeriodMinutesChestnyZnakDataExchange);
                AddActionToListIfNeed(functionsList, UIResources.ChestnyZnakSettingsSetStorageDaysLimit, deps.LightAlcoholSettingsAndOperations.SetStorageDaysLimit);
                AddActionToListIfNeed(functionsList, UIResources.ChestnyZnakAddressV3, deps.LightAlcoholSettingsAndOperations.SetChestnyZnakAddressV3);
                AddActionToListIfNeed(functionsList, UIResources.ChestnyZnakAddressV4, deps.LightAlcoholSettingsAndOperations.SetChestnyZnakAddressV4);
                // The switch to the TTK version is offered only while it is off, since
                // SetUseVersionWithLoadTTK can only turn it on.
                AddActionToListIfNeed(functionsList, UIResources.VersionWithLoadTTK, SetUseVersionWithLoadTTK, !deps.ConfigService.Value.GetConfig().UseVersionWithLoadTTK);
                // When the TTK version is on, the rounding-discount toggle appears; the discount
                // picker on the next call needs both flags. Example: TTK on and discount off gives
                // the toggle captioned IsDiscountUseForRounding and no picker.
                AddActionToListIfNeed(functionsList, deps.ConfigService.Value.GetConfig().IsDiscountUseForRounding ? UIResources.IsDiscountNotUseForRounding : UIResources.IsDiscountUseForRounding, SetIsDiscountUseForRounding, deps.ConfigService.Value.GetConfig().UseVersionWithLoadTTK);
                AddActionToListIfNeed(functionsList, UIResources.DiscountForRounding, deps.LightAlcoholSettingsAndOperations.SetRoundingDiscount,
                    deps.ConfigService.Value.GetConfig().UseVersionWithLoadTTK && deps.ConfigService.Value.GetConfig().IsDiscountUseForRounding);
                AddActionToListIfNeed(functionsList, deps.ConfigService.Value.GetConfig().IsUseKegExpirationToChestnyZnak
                        ? UIResources.IsNotUseKegExpirationToChestnyZnak : UIResources.IsUseKegExpirationToChestnyZnak,
                    SetIsUseKegExpirationToChestnyZnak);

                AddActionToListIfNeed(functionsList, deps.ConfigService.Value.GetConfig().IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak
                        ? UIResources.IsNotAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak : UIResources.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
                    SetIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak);

                // The FSRAR id entry below follows this toggle and is shown only while keg EGAIS
                // write-off acts are being sent.
                AddActionToListIfNeed(functionsList, deps.ConfigService.Value.GetConfig().IsSendKegBeerEgaisWriteOffActs
                        ? UIResources.IsNotSendKegBeerEgaisWriteOffActs : UIResources.IsSendKegBeerEgaisWriteOffActs,
                    deps.LightAlcoholSettingsAndOperations.SetIsSendKegBeerEgaisWriteOffActs);
                AddActionToListIfNeed(functionsList, UIResources.FSRARId, deps.StrongAlcoholSettingsAndOperations.SetFsrarId,
                    deps.ConfigService.Value.GetConfig().IsSendKegBeerEgaisWriteOffActs);


                viewManager.ShowChooserPopup(UIResources.ChestnyZnakSettingsTitle, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowDraftBeerSettings button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for IsUseDraughtBeer: confirm, write !oldValue for this terminal, log, then
        /// report.
        /// </summary>
        public void SetIsUseDraughtBeer(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsUseDraughtBeer ?
                    UIResources.IsNotUseDraughtBeer : UIResources.IsUseDraughtBeer;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsUseDraughtBeer;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsUseDraughtBeer,
                    oldValue ? UIResources.ConfirmationChangeIsNotUseDraughtBeer : UIResources.ConfirmationChangeIsUseDraughtBeer))
                {
                    deps.Log.Value.Info($"{nameof(SetIsUseDraughtBeer)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsUseDraughtBeer = !oldValue; }
                );

                deps.Log.Value.Info($"IsUseDraughtBeer changed from [{oldValue}] to [{!oldValue}].");

                // The result text follows the new value: UseDraughtBeerChanged when the flag has
                // just been enabled.
                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.UseDraughtBeerChanged : UIResources.NotUseDraughtBeerChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsUseDraughtBeer button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// One-way switch. It turns UseVersionWithLoadTTK on and then clears the tap volumes and
        /// products.
        /// </summary>
        public void SetUseVersionWithLoadTTK(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.VersionWithLoadTTK}\".");

                // If the flag is already on, an error popup is shown and the method returns before
                // any confirmation is asked.
                if (deps.ConfigService.Value.GetConfig().UseVersionWithLoadTTK)
                {
                    viewManager.ShowErrorPopup(UIResources.VersionWithLoadTTKAlreadySet);
                    return;
                }

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterUseVersionWithLoadTTK,
                    UIResources.ConfirmationChangeUseVersionWithLoadTTK))
                {
                    deps.Log.Value.Info($"{nameof(SetUseVersionWithLoadTTK)}: cancelled by user, value not changed.");
                    return;
                }

                // The check is repeated inside the update because the config may have changed
                // while the confirmation was open. The delegate returns false to decline the write
                // when the flag is already set.
                bool updated = deps.ConfigService.Value.TryUpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) =>
                    {
                        if (actual.UseVersionWithLoadTTK)
                        {
                            return false;
                        }

                        actual.UseVersionWithLoadTTK = true;
                        return true;
                    });

                // When the update is declined, the taps are left alone, so clearing happens only
                // together with an actual switch.
                if (!updated)
                {
                    deps.Log.Value.Info("UseVersionWithLoadTTK is already set (changed while the confirmation was open), taps are not cleared.");
                    viewManager.ShowErrorPopup(UIResources.VersionWithLoadTTKAlreadySet);
                    return;
                }

                deps.Log.Value.Info($"UseVersionWithLoadTTK changed.");

                // Runs only after the config write has succeeded. An exception here is reported by
                // the catch below, with the flag already on.
                deps.KegTapAndAmountDbOperations.Value.ClearTapsVolumesAndProducts();
                deps.Log.Value.Info($"Taps volumes and products are cleared after UseVersionWithLoadTTK change.");

                // Success is reported only after both the flag write and the clearing have
                // finished.
                viewManager.ShowOkPopup(UIResources.Message, UIResources.UseVersionWithLoadTTKChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetUseVersionWithLoadTTK button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for IsDiscountUseForRounding. ShowDraftBeerSettings lists its button only while
        /// the TTK version is on.
        /// </summary>
        public void SetIsDiscountUseForRounding(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsDiscountUseForRounding ?
                    UIResources.IsDiscountNotUseForRounding : UIResources.IsDiscountUseForRounding;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsDiscountUseForRounding;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsDiscountUseForRounding,
                    oldValue ? UIResources.ConfirmationChangeIsDiscountNotUseForRounding : UIResources.ConfirmationChangeIsDiscountUseForRounding))
                {
                    deps.Log.Value.Info($"{nameof(SetIsDiscountUseForRounding)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsDiscountUseForRounding = !oldValue; }
                );

                deps.Log.Value.Info($"IsDiscountUseForRounding changed from [{oldValue}] to [{!oldValue}].");

                // Reports DiscountUseForRoundingChanged when the flag has just been turned on.
                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ?
                        UIResources.DiscountUseForRoundingChanged : UIResources.DiscountNotUseForRoundingChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsDiscountUseForRounding button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for IsUseKegExpirationToChestnyZnak, following the same confirm-and-invert steps.
        /// </summary>
        public void SetIsUseKegExpirationToChestnyZnak(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsUseKegExpirationToChestnyZnak ?
                    UIResources.IsNotUseKegExpirationToChestnyZnak : UIResources.IsUseKegExpirationToChestnyZnak;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsUseKegExpirationToChestnyZnak;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsUseKegExpirationToChestnyZnak,
                    oldValue ? UIResources.ConfirmationChangeIsNotUseKegExpirationToChestnyZnak : UIResources.ConfirmationChangeIsUseKegExpirationToChestnyZnak))
                {
                    deps.Log.Value.Info($"{nameof(SetIsUseKegExpirationToChestnyZnak)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsUseKegExpirationToChestnyZnak = !oldValue; }
                );

                deps.Log.Value.Info($"IsUseKegExpirationToChestnyZnak changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.IsUseKegExpirationToChestnyZnakChanged : UIResources.NotIsUseKegExpirationToChestnyZnakChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsUseKegExpirationToChestnyZnak button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Shows a window built from the current config; nothing is written.
        /// </summary>
        public void ShowDraughtBeerSettingsInfo(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.SettingsInfoTitle}\".");

                var config = deps.ConfigService.Value.GetConfig();
                // The discount name is looked up only when DiscountForRoundingId has a value. If
                // the lookup returns null, the ?. passes null, the same as when no id is set.
                deps.WindowsShower.Value.Show(new DraughtBeerSettingsInfoViewModel(config.ToDraughtBeerViewModel(
                    config.DiscountForRoundingId.HasValue
                        ? deps.PluginOperations.Value.TryGetDiscountTypeById(config.DiscountForRoundingId.Value)?.Name
                        : null)));
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowDraughtBeerSettingsInfo button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak: confirm, write the
        /// inverse of the value read for this terminal, log, then report.
        /// </summary>
        internal void SetIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak ?
                    UIResources.IsNotAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak : UIResources.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
                    oldValue ? UIResources.ConfirmationChangeIsNotAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak : UIResources.ConfirmationChangeIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak))
                {
                    deps.Log.Value.Info($"{nameof(SetIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = !oldValue; }
                );

                deps.Log.Value.Info($"IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnakChanged : UIResources.NotIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnakChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Chooser for strong alcohol: the use toggle, opening for bottling, leftovers inventory,
        /// the excise stamp volume change, and the nested settings chooser.
        /// </summary>
        private void ShowStrongAlcoholOperations(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.StrongAlcohol}\".");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>
                {
                    (
                        deps.ConfigService.Value.GetConfig().IsUseStrongAlcohol ?
                        UIResources.IsNotUseStrongAlcohol : UIResources.IsUseStrongAlcohol,
                        SetIsUseStrongAlcohol
                    ),
                    ( UIResources.OpenForBottling, deps.StrongAlcoholSettingsAndOperations.OpenForBottling ),
                    ( UIResources.InventariseLeftovers, deps.StrongAlcoholSettingsAndOperations.InventariseStrongAlcoholLeftOvers ),
                    ( UIResources.ChangePoppedExciseStampVolume, deps.StrongAlcoholSettingsAndOperations.ChangeExciseStampVolume ),
                    ( UIResources.ButtonSettingsTitle, ShowStrongAlcoholSettings ),
                };

                // The first entry, the use toggle, is the default selection.
                viewManager.ShowChooserPopup(UIResources.StrongAlcohol, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong)
                    .function?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowStrongAlcoholOperations button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Strong alcohol settings chooser. All entries are unconditional; two captions reflect the
        /// current cocktails mode and the excise-stamp check state.
        /// </summary>
        private void ShowStrongAlcoholSettings(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.ButtonSettingsTitle}\" StrongAlcohol.");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>();

                AddActionToListIfNeed(functionsList, UIResources.SettingsInfoTitle, ShowStrongAlcoholSettingsInfo);
                AddActionToListIfNeed(functionsList, UIResources.FSRARId, deps.StrongAlcoholSettingsAndOperations.SetFsrarId);
                AddActionToListIfNeed(functionsList, UIResources.UtmAddress, deps.StrongAlcoholSettingsAndOperations.SetUtmAddress);
                AddActionToListIfNeed(functionsList, UIResources.ChestnyZnakSettingsSetNomenclatures, deps.StrongAlcoholSettingsAndOperations.SetStrongAlcoholNomenclatures);

                // The caption follows IsCocktailsByTechCard: tech-card wording when it is true,
                // inventarisation wording when it is false.
                AddActionToListIfNeed(functionsList, deps.ConfigService.Value.GetConfig().IsCocktailsByTechCard ?
                    UIResources.EnterIsCocktailsByTechCard : UIResources.EnterIsCocktailsByInventarisation,
                    SetStrongAlcoholCocktailsMode);
                // Opens a further chooser, SetStrongAlcoholSaleByTimeSettings, rather than
                // changing a value directly.
                AddActionToListIfNeed(functionsList, UIResources.ControlSaleTime, SetStrongAlcoholSaleByTimeSettings);
                AddActionToListIfNeed(functionsList,
                    deps.ConfigService.Value.GetConfig().IsCheckExciseStampActivityInUtm ?
                        UIResources.EnterCheckExciseStampActivityInUtmOff : UIResources.EnterCheckExciseStampActivityInUtmOn,
                    SetCheckExciseStampActivityInUtm);

                viewManager.ShowChooserPopup(UIResources.StrongAlcoholSettingsTitle, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong)
                   .function?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowStrongAlcoholSettings button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Chooser for sale-by-time control: the on/off toggle plus setters for the sale interval,
        /// notification time and notification periodicity.
        /// </summary>
        private void SetStrongAlcoholSaleByTimeSettings(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.ControlSaleTime}\".");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>
                {
                    ( deps.ConfigService.Value.GetConfig().IsNeedStrongAlcoholSaleByTimeControl ?
                        UIResources.ControlSaleTimeOff : UIResources.ControlSaleTimeOn, SetNeedStrongAlcoholSaleByTimeControl ),
                    ( UIResources.SaleInterval, deps.StrongAlcoholSettingsAndOperations.SetStrongAlcoholSaleTimeInterval ),
                    ( UIResources.NotificationInterval, deps.StrongAlcoholSettingsAndOperations.SetNotificationTime ),
                    ( UIResources.NotificationPeriodicity, deps.StrongAlcoholSettingsAndOperations.SetNotificationDisplayPeriodicity ), };

                viewManager.ShowChooserPopup(UIResources.SaleByTime, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong)
                    .function?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetStrongAlcoholSaleByTimeSettings button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for IsUseStrongAlcohol, using the shared confirm-and-invert steps.
        /// </summary>
        public void SetIsUseStrongAlcohol(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsUseStrongAlcohol ?
                    UIResources.IsNotUseStrongAlcohol : UIResources.IsUseStrongAlcohol;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsUseStrongAlcohol;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsUseStrongAlcohol,
                    oldValue ? UIResources.ConfirmationChangeIsNotUseStrongAlcohol : UIResources.ConfirmationChangeIsUseStrongAlcohol))
                {
                    deps.Log.Value.Info($"{nameof(SetIsUseStrongAlcohol)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsUseStrongAlcohol = !oldValue; }
                );

                deps.Log.Value.Info($"IsUseStrongAlcohol changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.UseStrongAlcoholChanged : UIResources.NotUseStrongAlcoholChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsUseStrongAlcohol button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Switches cocktails between tech-card and inventarisation modes, stored as
        /// IsCocktailsByTechCard. Example: with oldValue true, the user confirms inventarisation,
        /// false is written and CocktailsByInventarisationInUse is reported.
        /// </summary>
        public void SetStrongAlcoholCocktailsMode(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                var buttonName = config.IsCocktailsByTechCard ?
                    UIResources.EnterIsCocktailsByTechCard : UIResources.EnterIsCocktailsByInventarisation;

                deps.Log.Value.Info($"Pressed \"{buttonName}\".");

                var oldValue = config.IsCocktailsByTechCard;

                // The dialog body is picked from the mode being switched to, not from the current
                // mode.
                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsCocktailsByTechCard,
                    oldValue ? UIResources.ConfirmationChangeIsCocktailsByInventarisation : UIResources.ConfirmationChangeIsCocktailsByTechCard))
                {
                    deps.Log.Value.Info($"{nameof(SetStrongAlcoholCocktailsMode)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsCocktailsByTechCard = !oldValue; }
                );

                deps.Log.Value.Info($"IsCocktailsByTechCard changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message, !oldValue ? UIResources.CocktailsByTechCardInUse : UIResources.CocktailsByInventarisationInUse);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetStrongAlcoholCocktailsMode button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for sale-by-time control that also starts or cancels the background check to
        /// match the new value.
        /// </summary>
        public void SetNeedStrongAlcoholSaleByTimeControl(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                var buttonName = config.IsNeedStrongAlcoholSaleByTimeControl ?
                    UIResources.ControlSaleTimeOff : UIResources.ControlSaleTimeOn;

                deps.Log.Value.Info($"Pressed \"{buttonName}\".");

                var oldValue = config.IsNeedStrongAlcoholSaleByTimeControl;

                // The title is SaleByTime in both directions; only the body changes with oldValue.
                if (!viewManager.ShowOkCancelPopup(UIResources.SaleByTime,
                    oldValue ? UIResources.CancelStrongAlcoholSaleByTime : UIResources.UseStrongAlcoholSaleByTime))
                {
                    deps.Log.Value.Info($"{nameof(SetNeedStrongAlcoholSaleByTimeControl)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsNeedStrongAlcoholSaleByTimeControl = !oldValue; }
                );

                deps.Log.Value.Info($"IsNeedStrongAlcoholSaleByTimeControl changed from [{oldValue}] to [{!oldValue}].");

                // Runs after the config write, so the stored flag already matches when the check
                // is started or cancelled. Example: with oldValue false, true is written and
                // StartCheckStrongAlcoholSaleTimeTask is called.
                if (!oldValue) deps.StrongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();
                else deps.StrongAlcoholSaleByTimeManager.Value.CancelCheckStrongAlcoholSaleTimeTask();

                viewManager.ShowOkPopup(UIResources.Message, !oldValue ? UIResources.ControlSaleTimeIsOn : UIResources.ControlSaleTimeIsOff);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetNeedStrongAlcoholSaleByTimeControl button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Shows the strong alcohol settings window built from the current config through
        /// ToStrongAlcoholViewModel; nothing is written.
        /// </summary>
        public void ShowStrongAlcoholSettingsInfo(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.SettingsInfoTitle}\".");

                var config = deps.ConfigService.Value.GetConfig();
                deps.WindowsShower.Value.Show(new StrongAlcoholSettingsInfoViewModel(
                    config.ToStrongAlcoholViewModel()));
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowStrongAlcoholSettingsInfo button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for checking excise stamp activity in UTM: confirm, write the inverse for this
        /// terminal, then report.
        /// </summary>
        public void SetCheckExciseStampActivityInUtm(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                var buttonName = config.IsCheckExciseStampActivityInUtm ?
                    UIResources.EnterCheckExciseStampActivityInUtmOff : UIResources.EnterCheckExciseStampActivityInUtmOn;

                deps.Log.Value.Info($"Pressed \"{buttonName}\".");

                var oldValue = config.IsCheckExciseStampActivityInUtm;

                if (!viewManager.ShowOkCancelPopup(UIResources.CheckExciseStampActivityInUtm,
                    oldValue ? UIResources.CancelCheckExciseStampActivityInUtm : UIResources.UseCheckExciseStampActivityInUtm))
                {
                    deps.Log.Value.Info($"{nameof(SetCheckExciseStampActivityInUtm)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsCheckExciseStampActivityInUtm = !oldValue; });

                deps.Log.Value.Info($"IsCheckExciseStampActivityInUtm changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message, !oldValue ? UIResources.CheckExciseStampActivityInUtmOn : UIResources.CheckExciseStampActivityInUtmOff);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetCheckExciseStampActivityInUtm button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for IsUsePackedBeer. ShowPackedBeerAlcoholOperations derives its caption from the
        /// same flag.
        /// </summary>
        public void SetIsUsePackedBeer(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsUsePackedBeer ?
                    UIResources.IsNotUsePackedBeer : UIResources.IsUsePackedBeer;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsUsePackedBeer;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsUsePackedBeer,
                    oldValue ? UIResources.ConfirmationChangeIsNotUsePackedBeer : UIResources.ConfirmationChangeIsUsePackedBeer))
                {
                    deps.Log.Value.Info($"{nameof(SetIsUsePackedBeer)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsUsePackedBeer = !oldValue; }
                );

                deps.Log.Value.Info($"IsUsePackedBeer changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.UsePackedBeerChanged : UIResources.NotUsePackedBeerChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsUsePackedBeer button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Top-level chooser for common marks: catering marks, withdrawal, settings and settings
        /// info. All entries are unconditional.
        /// </summary>
        private void ShowCommonMarkOperations(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.CommonMark}\".");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>
                {
                    (
                        UIResources.CateringMarkOperationsTitle,
                        ShowCateringMarkOperations
                    ),
                    (
                        UIResources.WithdrawalOperationsTitle,
                        WithdrawalOperations
                    ),
                    ( UIResources.ButtonSettingsTitle, SettingsCommonMarkOperations ),
                    ( UIResources.SettingsInfoTitle, ShowCommonMarkSettingsInfo ),
                };

                viewManager.ShowChooserPopup(UIResources.CommonMark, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowCommonMarkOperations button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Catering mark chooser. The toggle's caption reads IsUseCommonMark, the flag that
        /// SetIsUseCateringMark writes.
        /// </summary>
        private void ShowCateringMarkOperations(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.CateringMarkOperationsTitle}\".");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>();
                AddActionToListIfNeed(functionsList, deps.ConfigService.Value.GetConfig().IsUseCommonMark
                        ? UIResources.IsNotUseCateringMark : UIResources.IsUseCateringMark,
                    SetIsUseCateringMark);

                AddActionToListIfNeed(functionsList, UIResources.DirectOsuDocumentSubmission, ShowDirectOsuDocumentSubmissionSettings);

                viewManager.ShowChooserPopup(UIResources.CateringMarkOperationsTitle, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowCateringMarkOperations button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Withdrawal chooser with two fixed entries: start a withdrawal, and list withdrawal
        /// documents.
        /// </summary>
        private void WithdrawalOperations(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.WithdrawalOperationsTitle}\" DraftBeer.");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>();

                AddActionToListIfNeed(functionsList, UIResources.WithdrawalTitle, deps.MarkSettingsAndOperations.Withdrawal);
                AddActionToListIfNeed(functionsList, UIResources.DocumentsInfo, deps.MarkSettingsAndOperations.ShowWithdrawalDocuments);

                viewManager.ShowChooserPopup(UIResources.WithdrawalOperationsTitle, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while WithdrawalOperations button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Common mark settings chooser. The INN and certificate entries appear only while
        /// IsUseBeerSettingsInCommonMark is false.
        /// </summary>
        private void SettingsCommonMarkOperations(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.Cheques}\" CommonMark.");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>();

                AddActionToListIfNeed(functionsList, deps.ConfigService.Value.GetConfig().IsUseBeerSettingsInCommonMark
                        ? UIResources.IsNotUseBeerSettingsInCommonMark : UIResources.IsUseBeerSettingsInCommonMark,
                    SetIsUseBeerSettingsInCommonMark);
                // Re-reads the config. Example: with the flag false there are three buttons
                // (toggle, INN, certificate); with it true there is the toggle alone.
                if (!deps.ConfigService.Value.GetConfig().IsUseBeerSettingsInCommonMark)
                {
                    AddActionToListIfNeed(functionsList, UIResources.Inn, deps.MarkSettingsAndOperations.SetChestnyZnakInnCommonMark);
                    AddActionToListIfNeed(functionsList, UIResources.Certificate, deps.MarkSettingsAndOperations.SetCertificateNameCommonMark);
                }

                viewManager.ShowChooserPopup(UIResources.WithdrawalOperationsTitle, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SettingsCommonMarkOperations button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Chooser for direct OSU document submission: its toggle and the common mark cheques view,
        /// both always present.
        /// </summary>
        private void ShowDirectOsuDocumentSubmissionSettings(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.ButtonSettingsTitle}\" DirectOsuDocumentSubmission.");

                var functionsList = new List<(string actionName, Action<Api.UI.IViewManager> function)>();

                // The caption names the action: with submission on, the button offers to turn it
                // off.
                AddActionToListIfNeed(functionsList, deps.ConfigService.Value.GetConfig().IsUseDirectOsuDocumentSubmission
                        ? UIResources.IsNotUseDirectOsuDocumentSubmission : UIResources.IsUseDirectOsuDocumentSubmission,
                    SetIsUseDirectOsuDocumentSubmission);
                AddActionToListIfNeed(functionsList, UIResources.Cheques, deps.MarkSettingsAndOperations.ShowCommonMarkSalesInfo);

                viewManager.ShowChooserPopup(UIResources.DirectOsuDocumentSubmission, functionsList, i => i.actionName, functionsList.First(), ButtonWidth.ExtraLong).function
                    ?.Invoke(viewManager);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowDirectOsuDocumentSubmissionSettings button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle whose captions speak of catering marks but which stores IsUseCommonMark.
        /// </summary>
        public void SetIsUseCateringMark(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsUseCommonMark ?
                    UIResources.IsNotUseCateringMark : UIResources.IsUseCateringMark;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsUseCommonMark;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsUseCateringMark,
                    oldValue ? UIResources.ConfirmationChangeIsNotUseCateringMark : UIResources.ConfirmationChangeIsUseCateringMark))
                {
                    deps.Log.Value.Info($"{nameof(SetIsUseCateringMark)}: cancelled by user, value not changed.");
                    return;
                }

                // Writes IsUseCommonMark, so ShowCateringMarkOperations shows the opposite caption
                // the next time it opens.
                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsUseCommonMark = !oldValue; }
                );

                deps.Log.Value.Info($"IsUseCommonMark changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.UseCateringMarkChanged : UIResources.NotUseCateringMarkChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsUseCateringMark button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for IsUseDirectOsuDocumentSubmission, with the same confirm-and-invert steps.
        /// </summary>
        public void SetIsUseDirectOsuDocumentSubmission(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsUseDirectOsuDocumentSubmission ?
                    UIResources.IsNotUseDirectOsuDocumentSubmission : UIResources.IsUseDirectOsuDocumentSubmission;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsUseDirectOsuDocumentSubmission;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsUseDirectOsuDocumentSubmission,
                    oldValue ? UIResources.ConfirmationChangeIsNotUseDirectOsuDocumentSubmission : UIResources.ConfirmationChangeIsUseDirectOsuDocumentSubmission))
                {
                    deps.Log.Value.Info($"{nameof(SetIsUseDirectOsuDocumentSubmission)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsUseDirectOsuDocumentSubmission = !oldValue; }
                );

                deps.Log.Value.Info($"IsUseDirectOsuDocumentSubmission changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.UseDirectOsuDocumentSubmissionChanged : UIResources.NotUseDirectOsuDocumentSubmissionChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsUseDirectOsuDocumentSubmission button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Toggle for IsUseBeerSettingsInCommonMark. After it changes, SettingsCommonMarkOperations
        /// shows or hides the INN and certificate entries the next time it opens.
        /// </summary>
        public void SetIsUseBeerSettingsInCommonMark(Api.UI.IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                string caption = config.IsUseBeerSettingsInCommonMark ?
                    UIResources.IsNotUseBeerSettingsInCommonMark : UIResources.IsUseBeerSettingsInCommonMark;

                deps.Log.Value.Info($"Pressed \"{caption}\".");

                var oldValue = config.IsUseBeerSettingsInCommonMark;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsUseBeerSettingsInCommonMark,
                    oldValue ? UIResources.ConfirmationChangeIsNotUseBeerSettingsInCommonMark : UIResources.ConfirmationChangeIsUseBeerSettingsInCommonMark))
                {
                    deps.Log.Value.Info($"{nameof(SetIsUseBeerSettingsInCommonMark)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((this.terminal.Id, this.terminal.IsMainTerminal),
                    (actual) => { actual.IsUseBeerSettingsInCommonMark = !oldValue; }
                );

                deps.Log.Value.Info($"IsUseBeerSettingsInCommonMark changed from [{oldValue}] to [{!oldValue}].");

                viewManager.ShowOkPopup(UIResources.Message,
                    !oldValue ? UIResources.UseBeerSettingsInCommonMarkChanged : UIResources.NotUseBeerSettingsInCommonMarkChanged);

            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetIsUseBeerSettingsInCommonMark button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Shows the common mark settings window built from the current config through
        /// ToCommonMarkViewModel; nothing is written.
        /// </summary>
        public void ShowCommonMarkSettingsInfo(Api.UI.IViewManager viewManager)
        {
            try
            {
                deps.Log.Value.Info($"Pressed \"{UIResources.SettingsInfoTitle}\".");

                var config = deps.ConfigService.Value.GetConfig();
                deps.WindowsShower.Value.Show(new CommonMarkSettingsInfoViewModel(
                    config.ToCommonMarkViewModel()));
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowCommonMarkSettingsInfo button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message, null);
            }
        }

        /// <summary>
        /// Disposes the composite holding the menu registration made in the constructor.
        /// </summary>
        public void Dispose()
        {
            subscriptions.Dispose();
        }
    }
}
