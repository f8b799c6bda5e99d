/*
 * Handles leaving the inventarisation window. Close picks a path from the add-product mode,
 * whether the product list is shown, and whether products or scanned bottle volumes exist: it
 * steps back to the list, cancels adding, asks to discard volumes, or asks to confirm exit. A
 * confirmed exit with products goes through SaveDraftAndClose, which closes only after a
 * successful draft write, asks a second question on a write error, and keeps the window open
 * otherwise. Declining a dialog calls ResetScanned, which returns to scanning unless a
 * connection-waiting or lock-lost popup must stay. DisposeAndClose tears down subscriptions and
 * the draft lock before invoking the window close action.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    public sealed partial class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
    {
        #region Methods

        /// <summary>
        /// Метод закрытия инвентаризации
        /// </summary>
        private void Close()
        {
            // The press is logged under the Cancel caption whichever branch follows, including the
            // step back to the list.
            PluginButtonPressLogger.LogPressedButton(UIResources.Cancel);

            // Both captions depend only on whether the product list is shown, and they are used
            // only by the bottle-volumes dialog below.
            var windowCancelText = IsShowInventariseProducts ? UIResources.Exit : UIResources.CancelBottleInventarisation;
            var popupCancelText = IsShowInventariseProducts ? UIResources.CancelInventarisationProducts : UIResources.CancelEnteredInventarisationVolumes;

            deps.Log.Value
                .Info($"Exit requested. Products: {InventariseProducts.Count}, bottles: {BottleVolumes.Count}, " +
                      $"IsAddProduct: {IsAddProduct}, IsShowInventariseProducts: {IsShowInventariseProducts}.");

            // In add-product mode with products already present, Cancel returns to the list
            // instead of exiting. For example, with 2 products and IsAddProduct true, the list is
            // shown and no dialog appears.
            if (IsAddProduct && InventariseProducts.Any())
            {
                IsShowInventariseProducts = true;
                IsAddProduct = false;
                deps.Log.Value.Info("Showed products list");
                return;
            }

            // The branch order matters. List shown with products opens the exit dialog that saves
            // the draft. Products exist but neither add mode nor the list is active cancels
            // adding. No products but bottle volumes asks to discard them. Nothing entered falls
            // through to ShowExitDialog.
            if (InventariseProducts.Any() && IsShowInventariseProducts)
            {
                ShowExitDialog();
            }
            else if (InventariseProducts.Any())
            {
                CancelAddProduct();
            }
            else if (BottleVolumes.Any())
            {
                // Yes here closes without writing a draft, because this branch is reached only
                // when the product list is empty.
                PopupContent = new YesNoMessageViewModel(
                    windowCancelText,
                    popupCancelText,
                    yes =>
                    {
                        deps.Log.Value.Info("Selected " + (yes ? "yes" : "cancel"));
                        if (yes)
                        {
                            DisposeAndClose();
                        }
                        else
                        {
                            // Declining keeps the entered bottle volumes and only resets the popup
                            // and scan state.
                            ResetScanned();
                        }
                    },
                    UIResources.Approve,
                    UIResources.Return,
                    false, false, true);
            }
            else
            {
                // With no products, ShowExitDialog hits its empty-list guard and closes the window
                // at once without any question.
                ShowExitDialog();
            }
        }

        /// <summary>
        /// Показывает пользователю попап подтверждения выхода из инвентаризации с объёмами.
        /// </summary>
        private void ShowExitDialog()
        {
            // An empty list has nothing to save, so the window closes without a dialog or draft
            // write.
            if (!InventariseProducts.Any())
            {
                deps.Log.Value.Info("The exit dialog is not shown: the product list is empty. Closing the window.");
                DisposeAndClose();
                return;
            }

            deps.Log.Value.Info($"Showing the exit dialog: the product list has {InventariseProducts.Count} item(s).");
            PopupContent = new YesNoMessageViewModel(
                UIResources.Exit,
                UIResources.CancelInventarisationProducts,
                yes =>
                {
                    deps.Log.Value.Info("Selected " + (yes ? "confirm" : "cancel"));
                    if (yes)
                    {
                        // Confirm writes the draft first. SaveDraftAndClose decides whether the
                        // window actually closes.
                        SaveDraftAndClose();
                    }
                    else
                    {
                        // Cancel leaves the products on screen and resumes scanning.
                        ResetScanned();
                    }
                },
                UIResources.Approve,
                UIResources.Cancel,
                false, true, false);
        }

        /// <summary>
        /// Сохраняет черновик и закрывает окно при успешной записи. При ошибке записи предлагает
        /// выйти без сохранения; при потере соединения или блокировки окно не закрывается.
        /// </summary>
        private void SaveDraftAndClose()
        {
            // Failed leads to a second question. Any result other than Written or Failed leaves
            // the window open with only a warning logged.
            var writeResult = SaveDraftWithResult();
            if (writeResult == DraftWriteResult.Failed)
            {
                AskExitWithoutSavingDraft();
                return;
            }

            if (writeResult != DraftWriteResult.Written)
            {
                // The log text is chosen by isMainTerminalUnavailable; in every other non-written
                // case the lock-lost text is used.
                deps.Log.Value.Warn(isMainTerminalUnavailable
                    ? "The window is not closed with the 'draft saved' notification: the draft was not saved because there is no connection to the main terminal. The user can wait for the connection or finish the inventarisation from the waiting popup."
                    : "The window is not closed with the 'draft saved' notification: the draft was not saved because the inventarisation draft lock is lost. The window closes after the lock lost message.");
                return;
            }

            // The notification comes before closing, and its own errors are only logged, so a
            // notification failure cannot stop the window from closing.
            NotifyDraftSaved();
            DisposeAndClose();
        }

        /// <summary>
        /// Предлагает выйти из инвентаризации без сохранения, если запись черновика завершилась ошибкой.
        /// </summary>
        private void AskExitWithoutSavingDraft()
        {
            deps.Log.Value.Warn(
                "The inventarisation draft is not saved because of a write error. Asking the user whether to exit without saving the last changes.");

            // Сначала снимается текущий попап.
            PopupContent = null;

            // Yes closes without another write attempt. No calls ResetScanned and keeps the window
            // open.
            PopupContent = new YesNoMessageViewModel(
                UIResources.Exit,                
                UIResources.InventarisationDraftSaveFailedExitQuestion,
                yes =>
                {
                    deps.Log.Value.Info(yes
                        ? "User chose to exit without saving the last changes. The draft keeps the last successfully saved state."
                        : "User stayed in the inventarisation window after the draft save error. The draft is saved again on the next change or exit.");

                    if (yes)
                    {
                        DisposeAndClose();
                    }
                    else
                    {
                        ResetScanned();
                    }
                },
                UIResources.InventarisationExitWithoutSaving,
                UIResources.Cancel, false, false, true);
        }

        /// <summary>
        /// Показывает уведомление о том, что изменения сохранены в черновик.
        /// Ошибка показа уведомления только записывается в лог.
        /// </summary>
        private void NotifyDraftSaved()
        {
            try
            {
                // This call is wrapped because it is the only step between a successful write and
                // DisposeAndClose.
                deps.PluginOperations.Value.AddNotificationMessage(
                    UIResources.InventarisationDraftSaved,
                    UIResources.NotificationStrongAlcoholPluginName);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error("Failed to show the inventarisation draft saved notification.", e);
            }
        }

        /// <summary>
        /// Сбрасывает текущий попап и считанные EAN и акцизную марку, чтобы можно было сканировать заново.
        /// </summary>
        private void ResetScanned()
        {
            // While either of these flags is set, ResetScanned leaves the popup and scanned values
            // in place and does not resubscribe to scanning.
            if (isMainTerminalUnavailable)
            {
                // Попап ожидания соединения должен оставаться на экране.
                deps.Log.Value.Info(
                    "The popup is not reset: no connection to the main terminal, the waiting popup must stay on the screen.");
                return;
            }
            if (isLockLost)
            {
                // Сообщение о потере блокировки остаётся на экране до его закрытия пользователем.
                deps.Log.Value.Info(
                    "The popup is not reset: the inventarisation draft lock lost message must stay on the screen until the user closes it.");
                return;
            }

            // Both scanned values are cleared before SubscribeToScan, so the next scan starts from
            // an empty EAN and excise stamp pair.
            PopupContent = null;
            scannedEan = null;
            scannedExciseStamp = null;
            SubscribeToScan();
        }

        /// <summary>
        /// Метод-обработчик события загрузки окна.
        /// </summary>
        public override void OnWindowLoaded()
        {
            // The dispatcher of the thread raising the load event is stored before user input
            // subscriptions start.
            uiDispatcher = Dispatcher.CurrentDispatcher;
            SubscribeToUserInput();
            base.OnWindowLoaded();
        }

        /// <summary>
        /// Освобождает ресурсы инвентаризации и закрывает окно.
        /// </summary>
        private void DisposeAndClose()
        {
            // Dispose runs before the close action, so subscriptions, lock watching and the draft
            // lock are handled before the window goes away.
            Dispose();
            CloseBaseWindowAction?.Invoke();
        }

        /// <summary>
        /// Marks the instance disposed first. Subscriptions may be null and are skipped then.
        /// Lock-owner watching stops before the draft lock is released.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
            subscriptions?.Dispose();
            userActivity.Unsubscribe();
            StopWatchingLockOwner();
            ReleaseInventarisationDraftLock();
        }

        #endregion
    }
}
