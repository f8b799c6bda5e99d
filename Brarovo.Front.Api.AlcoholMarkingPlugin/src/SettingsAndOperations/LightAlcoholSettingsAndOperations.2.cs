/*
 * Handles the plugin's setting and operation actions for draught (keg) beer, packed beer, taps and
 * pour amounts. Most public methods carry a SettingOrOperation attribute, take the host's
 * IViewManager, and run one user action inside a try/catch that logs ExceptionMessages() and shows
 * e.Message in an error popup. The settings methods mostly share one pattern: read the local
 * config, prompt with the current value, treat a null answer as cancel, then write the field and
 * save the whole config object. Tap, amount and nomenclature actions work through the keg, tap and
 * amount database operations. The document windows receive refresh and action callbacks that
 * reread the database and pass work to the Chestny Znak exchange manager or the EGAIS write-off
 * manager on thread-pool tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Amounts;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Taps;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Amounts;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    /// <summary>
    /// Handler class for the actions above. log, windowsShower, kegTapAndAmountDbOperations and
    /// UpdateMenuItemProductInfos come from BaseSettingsAndOperations; the Lazy fields at the end
    /// supply the other services.
    /// </summary>
    public sealed class LightAlcoholSettingsAndOperations : BaseSettingsAndOperations
    {

        #region Draft beer

        #region DocumentsInfo

        /// <summary>
        /// Opens the draught beer documents window. Each row pairs a document with its product name
        /// and with its latest linked withdrawal document. The window also gets callbacks to reload
        /// rows and the common error text, send, delete or recreate documents, and run the EGAIS
        /// check on selected documents.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.DraftBeerOperationShowDraftBeerDocuments)]
        public void ShowDraftBeerDocuments(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.ButtonDraftBeerDocumentsTitle}\".");

                // The callbacks below capture these locals and reassign them on each refresh, so
                // later callbacks work on the lists loaded last.
                var documents = kegTapAndAmountDbOperations.Value.GetAllDocuments();
                var withdrawalDocuments = commonMarkOperations.Value.GetAllWithdrawalDocuments();
                // This is the error text shown when the window opens; the fourth callback
                // refetches it for the same document type.
                var alertMessage = chestnyZnakExchangeManager.Value.GetCommonError(DocumentType.DraughtBeer);

                // Names are resolved once, for the product ids present at opening. The refresh
                // callback reuses this map, so a document whose product was not in it gets a null
                // name instead of a lookup.
                var kegAlcoholIdWithName = GetProductIdWithName(documents.Select(p => p.ProductId).ToList());
     
                // For each document, the withdrawal chosen is the one whose ConnectToTapDocumentId
                // equals the document Id and whose RequestDateTime is latest. With no match,
                // FirstOrDefault passes null to ToViewModel.
                windowsShower.Value.Show(new DocumentsInfoViewModel(
                    documents.Select(
                        d => d.ToViewModel(
                            kegAlcoholIdWithName.ContainsKey(d.ProductId)
                                ? kegAlcoholIdWithName[d.ProductId]
                                : null,
                            withdrawalDocuments
                                .Where(doc=>(doc.ConnectToTapDocumentId??Guid.Empty)==d.Id)
                                .OrderByDescending(doc=>doc.RequestDateTime)
                                .FirstOrDefault()
                            )
                        )
                        .ToList(),
                    () =>
                    {
                        // Reassigning the captured locals, instead of declaring new ones, means
                        // the recreate callback below searches the most recently reloaded
                        // documents and withdrawals.
                        documents = kegTapAndAmountDbOperations.Value.GetAllDocuments();
                        withdrawalDocuments = commonMarkOperations.Value.GetAllWithdrawalDocuments();

                        // Builds rows the same way as the initial list, reusing the name map built
                        // at opening.
                        return documents
                            .Select(
                                d => d.ToViewModel(
                                    kegAlcoholIdWithName.ContainsKey(d.ProductId)
                                        ? kegAlcoholIdWithName[d.ProductId]
                                        : null,
                                    withdrawalDocuments
                                        .Where(doc=>(doc.ConnectToTapDocumentId??Guid.Empty)==d.Id)
                                        .OrderByDescending(doc=>doc.RequestDateTime)
                                        .FirstOrDefault()
                                    )
                                )
                            .ToList();
                    },
                    alertMessage,
                    () => chestnyZnakExchangeManager.Value.GetCommonError(DocumentType.DraughtBeer),
                    x => Task.Run(() =>
                    {
                        // Sending runs on a thread-pool task. The catch records any exception in
                        // the log, so it is not left stored in a task that nobody awaits, and the
                        // task itself completes normally.
                        try
                        {
                            chestnyZnakExchangeManager.Value.SendSelectedDocuments(x);
                            log.Value.Info("Documents sending to Chestny znak initialized.");
                        }
                        catch (Exception e)
                        {
                            log.Value.Error("Exception in SendSelectedDocuments()", e);
                        }
                    }),
                    chestnyZnakExchangeManager.Value.DeleteSelectedDocument,
                    recreateDocumentId =>
                    {
                        // Recreate callback. The config is read on every call, so a change to the
                        // auto-withdrawal flag takes effect without reopening the window.
                        var localConfig = configService.Value.GetConfig();

                        // SingleOrDefault returns null when the id is not in the last loaded list,
                        // and the null check below turns that into a DocumentNotFound error. It
                        // throws if two documents share the id.
                        var selectedDocument = documents
                            .SingleOrDefault(d => d.Id == recreateDocumentId);

                        // Uses a lifted nullable comparison, so withdrawals with no link never
                        // match. Among the matches, the one with the latest RequestDateTime wins.
                        var correspondingWithdrawalDoc = withdrawalDocuments
                            .Where(d => d.ConnectToTapDocumentId == recreateDocumentId)
                            .OrderByDescending(d => d.RequestDateTime)
                            .FirstOrDefault();

                        if (selectedDocument == null)
                        {
                            throw new Exception(UIResources.DocumentNotFound);
                        }

                        // A Locked or NotPaid document skips both checks and is always recreated.
                        // A document in any other state passes only when auto-withdrawal is on and
                        // a linked withdrawal exists in Locked, NotPaid or Error; in that case
                        // only the withdrawal is recreated, still tied to the original document
                        // id.
                        if (selectedDocument.ChestnyZnakState != ChestnyZnakDocumentInfoState.Locked
                            && selectedDocument.ChestnyZnakState != ChestnyZnakDocumentInfoState.NotPaid)
                        {
                            // The first rejection: with the flag off or no linked withdrawal,
                            // nothing could be recreated for a document in this state.
                            if (!localConfig.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak ||
                                correspondingWithdrawalDoc == null)
                            {//если не можем создать автоматом вывод в оборот - отменяем попытку пересоздания
                                throw new Exception(
                                    string.Format(
                                        UIResources.CannotRecreateDocumentInStatusFormat,
                                        selectedDocument.ChestnyZnakState.GetUserString(),
                                        ChestnyZnakDocumentInfoState.Locked.GetUserString(),
                                        ChestnyZnakDocumentInfoState.NotPaid.GetUserString(),
                                        ChestnyZnakDocumentInfoState.Error.GetUserString()));
                            }

                            // Reached only when the main document is not Locked or NotPaid. This
                            // check lets the withdrawal go ahead from Locked, NotPaid or Error, the
                            // same states the creation step below accepts and the message lists.
                            if (correspondingWithdrawalDoc.State != ChestnyZnakDocumentInfoState.Locked
                                && correspondingWithdrawalDoc.State != ChestnyZnakDocumentInfoState.NotPaid
                                && correspondingWithdrawalDoc.State != ChestnyZnakDocumentInfoState.Error)
                            {
                                //если не можем пересоздать приемку и соответствующий вывод в оборот - отменяем попытку пересоздания
                                throw new Exception(
                                    string.Format(
                                        UIResources.CannotRecreateDocumentsInStatusesFormat,
                                        selectedDocument.ChestnyZnakState.GetUserString(),
                                        correspondingWithdrawalDoc.State.GetUserString(),
                                        ChestnyZnakDocumentInfoState.Locked.GetUserString(),
                                        ChestnyZnakDocumentInfoState.NotPaid.GetUserString(),
                                        ChestnyZnakDocumentInfoState.Error.GetUserString()));
                            }
                        }

                        // Starts as the existing id, so a withdrawal recreated on its own stays
                        // linked to the current document. It is replaced below when the document
                        // itself is recreated.
                        var tempDraughtBeerDocumentId = selectedDocument.Id;

                        // Recreating the main document is limited to these two states, matching
                        // the bypass of the checks above.
                        if (selectedDocument.ChestnyZnakState == ChestnyZnakDocumentInfoState.Locked
                            || selectedDocument.ChestnyZnakState == ChestnyZnakDocumentInfoState.NotPaid)
                        {
                            // Builds a new document from the old one's product, commodity mark,
                            // connect and expiration times, id and volume. The returned id links
                            // the withdrawal created next.
                            tempDraughtBeerDocumentId = this.kegTapAndAmountDbOperations.Value
                                .RecreateDraughtBeerDocument(selectedDocument.ProductId,
                                    selectedDocument.CommodityMark,
                                    selectedDocument.ConnectDateTime,
                                    selectedDocument.ExpirationDateTime,
                                    selectedDocument.Id,
                                    selectedDocument.Volume);
                        }

                        // Repeats the state test because a Locked or NotPaid main document skipped
                        // the checks above. If that document's withdrawal is missing, is in
                        // another state, or the flag is off, only the main document is recreated.
                        // Example: main Locked, withdrawal in Error, flag on gives a new document
                        // plus a new withdrawal tied to the new id.
                        if (localConfig.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak
                            && correspondingWithdrawalDoc != null
                            && (correspondingWithdrawalDoc.State == ChestnyZnakDocumentInfoState.Locked
                            || correspondingWithdrawalDoc.State == ChestnyZnakDocumentInfoState.NotPaid
                            || correspondingWithdrawalDoc.State == ChestnyZnakDocumentInfoState.Error))
                        {
                            // Reuses only the first mark in the stored JSON list, with the current
                            // local time. First() throws if the list deserializes as empty.
                            kegTapAndAmountDbOperations.Value.CreateDraughtBeerWithdrawalDocument(
                                JsonConverter.DeserializeFromString<List<string>>(
                                    correspondingWithdrawalDoc.CommodityMarks).First(), DateTime.Now, tempDraughtBeerDocumentId);
                        }

                        // This logs the id the withdrawal was linked to: the new document id if
                        // the document was recreated, otherwise the original one.
                        log.Value.Info($"Draught beer document [{tempDraughtBeerDocumentId}] successfully recreated.");
                    },
                    x => Task.Run(() =>
                    {
                        // Same background pattern as sending: the selected documents go to the
                        // EGAIS check on a thread-pool task, and failures are only logged.
                        try
                        {
                            creationBeerEgaisWriteOffActsManager.Value.CheckForEgaisSelectedDraughtBeerDocuments(x);
                        }
                        catch (Exception e)
                        {
                            log.Value.Error("Exception in CheckForEgaisSelectedDraughtBeerDocuments()", e);
                        }
                    }),
                    true));
            }
            catch (Exception e)
            {
                // Catches failures thrown while loading data or while building and showing the
                // window. Exceptions raised later inside the callbacks are not caught here; the
                // background ones are caught inside their tasks.
                log.Value.Error($"Error while {nameof(ShowDraftBeerDocuments)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        #endregion

        #region Tap operations

        /// <summary>
        /// Hands the whole action to the draught beer operations service. There is no try/catch
        /// here, so any exception from that call propagates to the caller.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.TapOperationConnectingKegToTap)]
        public void ConnectingKegToTap(IViewManager viewManager)
        {
            draughtBeerOperations.Value.ConnectingKegToTap(viewManager);
        }

        /// <summary>
        /// Detaches the keg from a tap the user chooses. Free taps and empty tap lists are reported
        /// with popups instead of exceptions.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.TapOperationDisconnectingKegFromTap)]
        public void DisconnectingKegFromTap(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.TapOperationDisconnectingKegFromTap}\".");

                // Null stops the action. Either no taps exist, and ChooseTapFromDb has already
                // shown an error, or the chooser returned nothing.
                ITapKegEntityItem selectedTap = ChooseTapFromDb(viewManager, UIResources.TapOperationDisconnectingKegFromTap);
                if (selectedTap == null)
                {
                    return;
                }

                // The tap is reread by id, so the database, not the chosen list item, decides
                // whether a product is connected. A tap without a ProductId is reported as not
                // connected and left unchanged.
                if (!kegTapAndAmountDbOperations.Value.GetTapById(selectedTap.Id).ProductId.HasValue)
                {
                    viewManager.ShowErrorPopup(string.Format(UIResources.TapIsNotConnectedErrorFormat, selectedTap.Name));
                    return;
                }

                // The success popup and log entry come after the removal, so a failing removal
                // goes to the catch without showing either.
                kegTapAndAmountDbOperations.Value.RemoveKegFromTap(selectedTap.Id);

                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.TapIsDisconnectedFormat, selectedTap.Name));

                log.Value.Info($"Cleared tap [{selectedTap.Id}] - [{selectedTap.Name}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(DisconnectingKegFromTap)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Creates a tap from a name typed on the on-screen keyboard.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.TapOperationAddTap)]
        public void AddTap(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.TapOperationAddTap}\".");

                var tapName = viewManager.ShowKeyboard(UIResources.EnterTapName);

                // Null, empty and whitespace-only input all cancel without a message. Any other
                // text is passed on exactly as typed, with no trimming.
                if (string.IsNullOrWhiteSpace(tapName))
                {
                    return;
                }

                kegTapAndAmountDbOperations.Value.AddTap(tapName);
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.TapAddedFormat, tapName));

                log.Value.Info($"Added tap [{tapName}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(AddTap)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Deletes a chosen tap, asking for confirmation first only when a keg is still connected.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.TapOperationRemoveTap)]
        public void RemoveTap(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.TapOperationRemoveTap}\".");

                ITapKegEntityItem selectedTap = ChooseTapFromDb(viewManager, UIResources.TapOperationRemoveTap);
                if (selectedTap == null)
                {
                    return;
                }

                // Short-circuit order matters here. The confirmation is asked only when the tap
                // has a connected product, and cancelling it stops the removal. A free tap is
                // removed without any prompt.
                if (kegTapAndAmountDbOperations.Value.GetTapById(selectedTap.Id).ProductId.HasValue
                    && !viewManager.ShowOkCancelPopup(UIResources.Warning, string.Format(UIResources.RemoveConnectedTapErrorFormat, selectedTap.Name)))
                {
                    return;
                }

                kegTapAndAmountDbOperations.Value.RemoveTap(selectedTap.Id);
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.TapRemovedFormat, selectedTap.Name));

                log.Value.Info($"Removed tap [{selectedTap.Id}] - [{selectedTap.Name}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(RemoveTap)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Renames a chosen tap.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.TapOperationEditTap)]
        public void EditTap(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.TapOperationEditTap}\".");

                ITapKegEntityItem selectedTap = ChooseTapFromDb(viewManager, UIResources.TapOperationEditTap);
                if (selectedTap == null)
                {
                    return;
                }

                // The keyboard opens with the current name. Clearing it or cancelling keeps the
                // old name, because blank input returns early.
                var newName = viewManager.ShowKeyboard(UIResources.EnterTapName, selectedTap.Name);
                if (string.IsNullOrWhiteSpace(newName))
                {
                    return;
                }

                // The log below records both the old name from the chosen item and the new name.
                kegTapAndAmountDbOperations.Value.EditTapName(selectedTap.Id, newName);
                viewManager.ShowOkPopup(UIResources.Message, UIResources.TapNameChanged);

                log.Value.Info($"Edited tap [{selectedTap.Id}] - from [{selectedTap.Name}] to [{newName}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(EditTap)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        #endregion

        #region Info windows

        /// <summary>
        /// Opens the taps info window with one row per tap, a refresh callback and ClearTap as the
        /// clear action.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.DraftBeerOperationsShowTapInfo)]
        public void ShowTapInfo(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.TapsInfo}\".");

                // Only taps that have a product contribute ids, so the name map covers the
                // products connected when the window opened. Refreshes reuse this same map.
                var kegAlcoholIdWithName = GetProductIdWithName(kegTapAndAmountDbOperations.Value
                    .GetAllKegTaps()
                    .Where(t => t.ProductId.HasValue)
                    .Select(t => t.ProductId.Value)
                    .ToList());

                // The initial rows and each refresh are built by GetTapViewModels, which rereads
                // taps and documents from the database every time.
                windowsShower.Value.Show(new TapsInfoViewModel(GetTapViewModels(kegAlcoholIdWithName),
                    () => GetTapViewModels(kegAlcoholIdWithName),
                    ClearTap));
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(ShowTapInfo)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Builds one view model per tap. A single batched query fetches the hanging documents for
        /// every tap's commodity mark, and each tap is then matched in memory.
        /// </summary>
        private IReadOnlyCollection<ITapViewModel> GetTapViewModels(Dictionary<Guid, string> kegAlcoholIdWithName)
        {
            var allTaps = kegTapAndAmountDbOperations.Value.GetAllKegTaps();

            var allCorrespondingHangingDocumentsInfos = kegTapAndAmountDbOperations
                .Value
                .GetDocumentsByCommodityMark(allTaps.Select(t => t.CommodityMark).ToList());

            var tapsVms = new List<ITapViewModel>();

            foreach (var tap in allTaps)
            {
                // The name stays null when the tap has no product or its product is not in the
                // map.
                string kegAlcoholName = null;
                if (tap.ProductId.HasValue)
                {
                    if (kegAlcoholIdWithName.ContainsKey(tap.ProductId.Value))
                    {
                        kegAlcoholName = kegAlcoholIdWithName[tap.ProductId.Value];
                    }
                }

                // Picks the latest connection, with the later request breaking ties. Example:
                // documents with the tap's mark connected at 10:00 and 12:00 give the 12:00 one;
                // two at 12:00 give the one with the later RequestDateTime. No match gives null.
                var correspondingHangingDocInfo = allCorrespondingHangingDocumentsInfos
                    .Where(d => d.CommodityMark == tap.CommodityMark)
                    .OrderByDescending(d => d.ConnectDateTime)
                    .ThenByDescending(i=>i.RequestDateTime)
                    .FirstOrDefault();

                tapsVms.Add(tap.ToViewModel(correspondingHangingDocInfo, kegAlcoholName));
            }

            return tapsVms;
        }

        /// <summary>
        /// Clear callback for the taps info window. Unlike DisconnectingKegFromTap, it reports
        /// problems by throwing and leaves showing the message to its caller. An unknown tap and a
        /// tap without a product are both rejected before any change is made.
        /// </summary>
        private void ClearTap(Guid id)
        {
            var tap = kegTapAndAmountDbOperations.Value.GetTapById(id);

            if (tap == null)
            {
                throw new Exception(string.Format(UIResources.TapNotFoundErrorFormat));
            }

            if (!tap.ProductId.HasValue)
            {
                throw new Exception(string.Format(UIResources.TapIsNotConnectedErrorFormat, tap.Name));
            }

            // Runs only after both checks pass, so the removal always targets an existing tap that
            // has a product.
            kegTapAndAmountDbOperations.Value.RemoveKegFromTap(id);

            log.Value.Info($"Cleared tap [{tap.Id}] - [{tap.Name}].");
        }

        #region Helpers

        /// <summary>
        /// Shared tap picker. With no taps configured, it shows TapsNotConfiguredError and returns
        /// null without opening the chooser; otherwise the draught beer operations service presents
        /// the list under the given title.
        /// </summary>
        private ITapKegEntityItem ChooseTapFromDb(IViewManager viewManager, string title = null)
        {
            var taps = kegTapAndAmountDbOperations.Value.GetAllKegTaps();

            if (taps.Any())
            {
                return draughtBeerOperations.Value.ChooseTap(viewManager, taps, title);
            }

            viewManager.ShowErrorPopup(UIResources.TapsNotConfiguredError);
            return null;
        }

        #endregion

        #endregion

        #region Nomenclature

        /// <summary>
        /// Loads the keg menu-item product infos and passes them to UpdateMenuItemProductInfos with
        /// the keg success message. SetPackedBeerNomenclatures uses the same helper with an extra
        /// title.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.DraftBeerOperationNomenclatureVersionWithLoadTtk)]
        public void SetNomenclaturesVersionWithLoadTTK(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Nomenclature}\" NomenclaturesVersionWithLoadTTK.");

                var menuItemProductInfos = kegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos();

                UpdateMenuItemProductInfos(viewManager, menuItemProductInfos, UIResources.KegAlcoholProductsChanged);
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetNomenclaturesVersionWithLoadTTK)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Sets the INN in the local config. Only a null keyboard result cancels; an empty string
        /// is accepted and saved, unlike tap names, where blank input is rejected.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SettingsChestnyZnakInn)]
        public void SetChestnyZnakInn(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Inn}\".");

                // Read-modify-save: a fresh config object is read, one field is changed, and the
                // complete object is passed back to SaveConfig.
                var config = configService.Value.GetConfig();
                var oldInn = config.Inn;
                var newInn = viewManager.ShowKeyboard(UIResources.EnterInn, oldInn);
                if (newInn == null)
                {
                    return;
                }

                config.Inn = newInn;
                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message, UIResources.InnChanged);

                // Both the old and the new values are logged.
                log.Value.Info($"Inn changed from [{oldInn}] to [{newInn}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetChestnyZnakInn)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Same pattern as the INN setting, for the KPP field: null cancels, any other string
        /// including empty is saved.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SettingsChestnyZnakKpp)]
        public void SetChestnyZnakKpp(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Kpp}\".");

                var config = configService.Value.GetConfig();
                var oldKpp = config.Kpp;
                var newKpp = viewManager.ShowKeyboard(UIResources.EnterKpp, oldKpp);
                if (newKpp == null)
                {
                    return;
                }

                config.Kpp = newKpp;
                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message, UIResources.KppChanged);

                log.Value.Info($"Kpp changed from [{oldKpp}] to [{newKpp}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetChestnyZnakKpp)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Same pattern for FiasId: null cancels, any other string including empty is saved.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SettingsChestnyZnakFiasId)]
        public void SetFiasId(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.FiasId}\".");

                var config = configService.Value.GetConfig();
                var oldFiasId = config.FiasId;
                var newFiasId = viewManager.ShowKeyboard(UIResources.EnterFiasId, oldFiasId);
                if (newFiasId == null)
                {
                    return;
                }

                config.FiasId = newFiasId;
                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message, UIResources.FiasIdChanged);

                log.Value.Info($"FiasId changed from [{oldFiasId}] to [{newFiasId}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetFiasId)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Chooses the signing certificate from those returned by Signer. The change is allowed
        /// only on the main terminal, and the chosen certificate's subject name and expiration are
        /// stored together.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SettingsCertificateName)]
        public void SetCertificateName(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Certificate}\".");

                // On any other terminal, the user sees a warning and the config is not read or
                // changed.
                if (!PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal)
                {
                    viewManager.ShowOkPopup(UIResources.Warning, UIResources.SetCertificateOnlyOnMainTerminal);
                    return;
                }

                var config = configService.Value.GetConfig();

                var currentCertificateName = config.CertificateName;
                var currentCertificateExpiration = config.CertificateExpiration;

                var certs = Signer.GetSignerCertificates();

                // With no signer certificates, an error popup is shown and nothing is saved.
                if (!certs.Any())
                {
                    viewManager.ShowErrorPopup(UIResources.CertificatesForConfigNotFound);
                    return;
                }

                // Each button shows the name, a line break, the owner followed by "; " when one is
                // set, then ValidOn and the expiry date. The "yyy" format prints a four-digit year
                // in full, the same as "yyyy".
                var newCertificate = viewManager.ShowChooserPopup(UIResources.EnterCertificate, certs,
                    i => $@"{i.Name}{Environment.NewLine}" +
                         $"{(string.IsNullOrWhiteSpace(i.FullNameOwner) ? string.Empty : i.FullNameOwner + "; ")}" +
                         $"{UIResources.ValidOn} {i.ExpirationDate:dd.MM.yyy}",
                    certs.FirstOrDefault(c => c.FullSubjectName == currentCertificateName
                                              && (currentCertificateExpiration.HasValue
                                                  ? c.ExpirationDate == currentCertificateExpiration
                                                  : true)));

                if (newCertificate == null)
                {
                    return;
                }

                // Storing the expiration next to the subject name lets the preselection above tell
                // apart certificates that share a subject.
                config.CertificateName = newCertificate.FullSubjectName;
                config.CertificateExpiration = newCertificate.ExpirationDate;

                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message, UIResources.CertificateChanged);

                log.Value.Info($"CertificateName changed from [{currentCertificateName}] to [{newCertificate.FullSubjectName}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetCertificateName)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Sets the exchange period in minutes through a numeric input dialog.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SettingsPeriodMinutesOfChestnyZnakDataExchange)]
        public void SetPeriodMinutesChestnyZnakDataExchange(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.ChestnyZnakDataExchangePeriodMinutes}\".");

                var config = configService.Value.GetConfig();
                var current = config.PeriodMinutesChestnyZnakDataExchange;
                // The as-cast gives null both on cancel and for any result that is not a
                // NumberInputDialogResult, and either way the method returns. The number is saved
                // with no range check in this method.
                var newNumber = viewManager.ShowInputDialog(UIResources.EnterChestnyZnakDataExchangePeriodMinutes,
                    InputDialogTypes.Number,
                    current) as NumberInputDialogResult;

                if (newNumber == null)
                {
                    return;
                }

                config.PeriodMinutesChestnyZnakDataExchange = newNumber.Number;
                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message,
                    UIResources.ChestnyZnakDataExchangePeriodMinutesChanged);

                log.Value.Info($"PeriodMinutesChestnyZnakDataExchange changed from [{current}] to [{newNumber.Number}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetPeriodMinutesChestnyZnakDataExchange)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Same numeric-dialog pattern as the exchange period, for StorageDaysLimit: null cancels
        /// and the entered number is saved unchecked.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetStorageDaysLimit)]
        public void SetStorageDaysLimit(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.ChestnyZnakSettingsSetStorageDaysLimit}\".");

                var config = configService.Value.GetConfig();
                var current = config.StorageDaysLimit;
                var newNumber = viewManager.ShowInputDialog(UIResources.EnterStorageDaysLimit,
                    InputDialogTypes.Number,
                    current) as NumberInputDialogResult;

                if (newNumber == null)
                {
                    return;
                }

                config.StorageDaysLimit = newNumber.Number;
                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message,
                    UIResources.StorageDaysLimitChanged);

                log.Value.Info($"StorageDaysLimit changed from [{current}] to [{newNumber.Number}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetStorageDaysLimit)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Sets the V3 address string. Null cancels and an empty string is saved; the same success
        /// message is used as for V4.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SettingsChestnyZnakAddressV3)]
        public void SetChestnyZnakAddressV3(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.ChestnyZnakAddressV3}\".");

                var config = configService.Value.GetConfig();
                var oldAddress = config.ChestnyZnakAddressV3;
                var newAddress = viewManager.ShowKeyboard(UIResources.EnterChestnyZnakAddressV3, oldAddress);
                if (newAddress == null)
                {
                    return;
                }

                config.ChestnyZnakAddressV3 = newAddress;

                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message, UIResources.ChestnyZnakAddressChanged);

                log.Value.Info($"ChestnyZnakAddressV3 changed from [{oldAddress}] to [{newAddress}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetChestnyZnakAddressV3)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Same as the V3 setter, for the V4 address field.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SettingsChestnyZnakAddressV4)]
        public void SetChestnyZnakAddressV4(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.ChestnyZnakAddressV4}\".");

                var config = configService.Value.GetConfig();
                var oldAddress = config.ChestnyZnakAddressV4;
                var newAddress = viewManager.ShowKeyboard(UIResources.EnterChestnyZnakAddressV4, oldAddress);
                if (newAddress == null)
                {
                    return;
                }

                config.ChestnyZnakAddressV4 = newAddress;

                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message, UIResources.ChestnyZnakAddressChanged);

                log.Value.Info($"ChestnyZnakAddressV4 changed from [{oldAddress}] to [{newAddress}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetChestnyZnakAddressV4)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Chooses the discount type used for rounding and stores its Id.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.DraftBeerOperationSetRoundingDiscount)]
        public void SetRoundingDiscount(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.DiscountForRounding}\".");

                var config = configService.Value.GetConfig();

                // Offers only discount types that are active, selectively applicable, flexible-sum
                // and manually applicable, sorted by name.
                var possibleDiscountTypes = PluginContext.Operations
                    .GetDiscountTypes()
                    .Where(i => i.CanApplySelectively && i.IsActive && i.DiscountByFlexibleSum && i.CanApplyManually)
                    .OrderBy(x => x.Name)
                    .ToList();

                // Find returns null when the stored id is not among the candidates, and then
                // nothing is preselected.
                var newDiscountType = viewManager.ShowChooserPopup(
                    UIResources.SelectDiscountForRounding,
                    possibleDiscountTypes.ToList(),
                    i => i.Name,
                    possibleDiscountTypes.Find(d => d.Id == config.DiscountForRoundingId),
                    ButtonWidth.Wide);

                // A null choice with an empty candidate list means no suitable discount exists, so
                // a message explains it. With candidates present, null is a plain cancel and
                // nothing is shown.
                if (newDiscountType == null)
                {
                    if (!possibleDiscountTypes.Any())
                    {
                        viewManager.ShowOkPopup(UIResources.Message, UIResources.PossibleDiscountForRoundingNotFound);
                    }

                    return;
                }

                config.DiscountForRoundingId = newDiscountType.Id;

                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message,
                    string.Format(UIResources.DiscountForRoundingChanged, newDiscountType.Name));

                log.Value.Info($"RoundingDiscount changed to [{newDiscountType.Name}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetRoundingDiscount)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Edits which products count as keg products. Every active product that needs beer marking
        /// is listed with a checkbox, and the database gets only the difference from the stored
        /// set.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.DraftBeerOperationSetProductNomenclatures)]
        public void SetKegNomenclatures(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.ChestnyZnakSettingsSetNomenclatures}\" KegNomenclatures.");

                var selectedProducts = kegTapAndAmountDbOperations.Value.GetAllKegAlcoholProducts();

                // A row starts checked when its product id is already among the stored keg
                // products.
                var productsSelectionViewModel = new ProductsSelectionViewModel(
                    PluginContext.Operations.GetActiveProducts()
                            .Where(product => product.IsNomenclatureNeedBeerMarking())
                            .Select(p => p.ToViewModel(selectedProducts.Any(s => s.ProductId == p.Id)))
                            .ToList());

                //ждем выбора товаров
                windowsShower.Value.Show(productsSelectionViewModel);
                // Result is read after Show returns, and null is treated as cancel.
                var selectedProductVms = productsSelectionViewModel.Result;

                if (selectedProductVms == null)
                {
                    return;
                }

                // Example: stored {A, B} and selected {B, C} give add {C} and remove {A}. B
                // appears in neither list and is left as it is.
                var newProductsToAdd = new List<Guid>();
                var noMoreSelectedProductsToRemove = new List<Guid>();

                foreach (var newSelectedProduct in selectedProductVms)
                {
                    if (selectedProducts.All(p => p.ProductId != newSelectedProduct.ProductId))
                    {
                        newProductsToAdd.Add(newSelectedProduct.ProductId);
                    }
                }

                // Every stored product missing from Result goes into the remove list, whether or
                // not it was offered in the window.
                foreach (var oldSelectedProduct in selectedProducts)
                {
                    if (selectedProductVms.All(p => p.ProductId != oldSelectedProduct.ProductId))
                    {
                        noMoreSelectedProductsToRemove.Add(oldSelectedProduct.ProductId);
                    }
                }

                // One call applies both lists; the success popup follows it.
                kegTapAndAmountDbOperations.Value.UpdateKegAlcoholProducts(newProductsToAdd, noMoreSelectedProductsToRemove);

                viewManager.ShowOkPopup(UIResources.Message, UIResources.KegAlcoholProductsChanged);

                log.Value.Info("Nomenclature updated successful.");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetKegNomenclatures)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        #endregion

        #region Volume operations

        /// <summary>
        /// Shows a menu of amount operations and runs the chosen one.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.AmountOperationsList)]
        public void ShowAmountOperations(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.AmountOperationsTitle}\".");

                var isThereAmounts = kegTapAndAmountDbOperations.Value.GetAllAmounts().Any();

                // Add is always offered. Remove and Info are offered only when at least one amount
                // exists at the moment the menu is built.
                var actions = new List<(string buttonDescription, Action<IViewManager> buttonAction)>
                {
                    (UIResources.AmountOperationAddAmount, AddAmount)
                };

                if (isThereAmounts)
                {
                    actions.Add((UIResources.AmountOperationRemoveAmount, RemoveAmount));
                    actions.Add((UIResources.AmountOperationShowAmountInfo, ShowAmountInfo));
                }

                // Add is preselected because it is the first entry.
                var chosenAction = viewManager.ShowChooserPopup(UIResources.AmountOperationsTitle,
                    actions,
                    i => i.buttonDescription,
                    actions.First(),
                    ButtonWidth.Wide);

                // The ?. skips the call when the returned tuple holds no action, as a default
                // tuple would.
                chosenAction.buttonAction?.Invoke(viewManager);
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(ShowAmountOperations)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Adds a pour amount typed on the keyboard. A null result cancels; unparsable or duplicate
        /// values are reported and not stored.
        /// </summary>
        private void AddAmount(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.AmountOperationAddAmount}\".");

                var amountString = viewManager.ShowKeyboard(UIResources.EnterAmount);

                if (amountString == null)
                {
                    return;
                }

                // Parsing goes through DecimalHelper. A false result shows
                // AmountEnteredIncorrectlyError, and nothing is stored.
                var result = decimalHelper.Value.TryParseWithInvariantSeparator(amountString, out decimal amount);

                if (!result)
                {
                    viewManager.ShowErrorPopup(UIResources.AmountEnteredIncorrectlyError);
                    return;
                }

                // The duplicate check uses decimal equality, which ignores trailing zeros: with
                // 0.5 stored, entering 0.50 counts as a duplicate. It is shown as an ordinary
                // message, not an error.
                if (kegTapAndAmountDbOperations.Value.GetAllAmounts().Any(a => a.Value == amount))
                {
                    viewManager.ShowOkPopup(UIResources.Message, String.Format(UIResources.DuplicatedAmountFormat, amount));
                    return;
                }

                kegTapAndAmountDbOperations.Value.AddAmount(amount);
                viewManager.ShowOkPopup(UIResources.Message, String.Format(UIResources.AmountAddedFormat, amount));

                // The raw input text is logged here, not the parsed value.
                log.Value.Info($"Added amount [{amountString}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(AddAmount)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Removes an amount chosen from the sorted list. A null choice ends the action without a
        /// message.
        /// </summary>
        private void RemoveAmount(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.AmountOperationRemoveAmount}\".");

                var selectedAmount = ChooseAmount(viewManager, UIResources.AmountOperationRemoveAmount);

                if (selectedAmount == null)
                {
                    return;
                }

                kegTapAndAmountDbOperations.Value.RemoveAmount(selectedAmount.Id);
                viewManager.ShowOkPopup(UIResources.Message, String.Format(UIResources.AmountRemovedFormat, selectedAmount.Value));

                log.Value.Info($"Removed amount [{selectedAmount.Id}] - [{selectedAmount.Value}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(RemoveAmount)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Opens a read-only window listing all amounts in ascending order.
        /// </summary>
        private void ShowAmountInfo(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.AmountOperationShowAmountInfo}\".");

                var amounts = kegTapAndAmountDbOperations.Value.GetAllAmounts()
                    .OrderBy(i => i.Value)
                    .ToList();

                windowsShower.Value.Show(new AmountsInfoViewModel(amounts.Select(x => x.ToViewModel()).ToArray()));
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(ShowAmountInfo)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Amount picker, sorted ascending, with the smallest value preselected. Labels use "F3" in
        /// the current culture, so 0.5 shows as 0.500 or 0,500. The title falls back to
        /// SelectAmount when none is given.
        /// </summary>
        private IAmountEntityItem ChooseAmount(IViewManager viewManager, string title = null)
        {
            var amounts = kegTapAndAmountDbOperations.Value
                .GetAllAmounts()
                .OrderBy(x => x.Value)
                .ToList();

            return viewManager.ShowChooserPopup(title ?? UIResources.SelectAmount,
                amounts,
                i => i.Value.ToString("F3"),
                amounts.FirstOrDefault(),
                ButtonWidth.Wide);
        }

        #endregion

        #endregion

        #region Packed beer alcohol

        /// <summary>
        /// Opens the packed beer mark sales window with a refresh callback and an action that
        /// starts EGAIS write-off act creation for the selected sales.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.PackedBeerOperationShowMarkSalesInfo)]
        public void ShowPackedBeerMarkSalesInfo(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Cheques}\" PackedBeer.");

                var documents = packedBeerMarkSaleDbOperations.Value.GetAllPackedBeerMarkSales();
                // Follows the draught documents window: the refresh callback reloads sales and
                // reassigns the captured list.
                var model = new PackedBeerMarkSalesInfoViewModel(documents.Select(d => d.ToViewModel()).ToList(),
                    () =>
                    {
                        documents = packedBeerMarkSaleDbOperations.Value.GetAllPackedBeerMarkSales();
                        return documents.Select(d => d.ToViewModel()).ToList();
                    },
                    x => Task.Run(() =>
                    {
                        // Write-off creation runs on a thread-pool task, and any exception is only
                        // logged.
                        try
                        {
                            creationBeerEgaisWriteOffActsManager.Value.CreatePackedBeerEgaisWriteOffActs(x);
                        }
                        catch (Exception e)
                        {
                            log.Value.Error("Exception in CreatePackedBeerEgaisWriteOffActs()", e);
                        }
                    }));

                windowsShower.Value.Show(model);
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(ShowPackedBeerMarkSalesInfo)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        #endregion

        #region Nomenclature packed beer alcohol

        /// <summary>
        /// Turns sending of packed beer EGAIS write-off acts on or off after the user confirms.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetIsSendPackedBeerEgaisWriteOffActs)]
        public void SetIsSendPackedBeerEgaisWriteOffActs(IViewManager viewManager)
        {
            try
            {
                var config = configService.Value.GetConfig();
                // The logged text names the action the press leads to, which is the opposite of
                // the current value.
                var message = config.IsSendPackedBeerEgaisWriteOffActs
                    ? UIResources.IsNotSendPackedBeerEgaisWriteOffActs
                    : UIResources.IsSendPackedBeerEgaisWriteOffActs;

                log.Value.Info($"Pressed \"{message}\".");

                var currentValue = config.IsSendPackedBeerEgaisWriteOffActs;

                // Cancel keeps the flag. OK stores its inverse, and the popup text below follows
                // the new value.
                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsSendPackedBeerEgaisWriteOffActs,
                    currentValue ? UIResources.ConfirmationChangeIsNotSendPackedBeerEgaisWriteOffActs : UIResources.ConfirmationChangeIsSendPackedBeerEgaisWriteOffActs))
                {
                    return;
                }

                config.IsSendPackedBeerEgaisWriteOffActs = !currentValue;

                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message,
                    config.IsSendPackedBeerEgaisWriteOffActs
                        ? UIResources.SendPackedBeerEgaisWriteOffActsChanged
                        : UIResources.NotSendPackedBeerEgaisWriteOffActsChanged);

                log.Value.Info($"IsSendPackedBeerEgaisWriteOffActs changed from [{currentValue}] to [{!currentValue}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetIsSendPackedBeerEgaisWriteOffActs)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        #endregion

        #region Nomenclature keg beer alcohol

        /// <summary>
        /// Same confirm-and-invert toggle as the packed beer setting, for
        /// IsSendKegBeerEgaisWriteOffActs.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetIsSendKegBeerEgaisWriteOffActs)]
        public void SetIsSendKegBeerEgaisWriteOffActs(IViewManager viewManager)
        {
            try
            {
                var config = configService.Value.GetConfig();
                var message = config.IsSendKegBeerEgaisWriteOffActs
                    ? UIResources.IsNotSendKegBeerEgaisWriteOffActs
                    : UIResources.IsSendKegBeerEgaisWriteOffActs;

                log.Value.Info($"Pressed \"{message}\".");

                var currentValue = config.IsSendKegBeerEgaisWriteOffActs;

                if (!viewManager.ShowOkCancelPopup(UIResources.EnterIsSendKegBeerEgaisWriteOffActs,
                    currentValue ? UIResources.ConfirmationChangeIsNotSendKegBeerEgaisWriteOffActs : UIResources.ConfirmationChangeIsSendKegBeerEgaisWriteOffActs))
                {
                    return;
                }

                config.IsSendKegBeerEgaisWriteOffActs = !currentValue;

                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message,
                    config.IsSendKegBeerEgaisWriteOffActs
                        ? UIResources.SendKegBeerEgaisWriteOffActsChanged
                        : UIResources.NotSendKegBeerEgaisWriteOffActsChanged);

                log.Value.Info($"IsSendKegBeerEgaisWriteOffActs changed from [{currentValue}] to [{!currentValue}].");
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetIsSendKegBeerEgaisWriteOffActs)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        #endregion

        #region Nomenclature packed beer alcohol

        /// <summary>
        /// Loads packed beer menu-item product infos and passes them to UpdateMenuItemProductInfos,
        /// adding the PackedBeerNomenclature title as the last argument.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.PackedBeerOperationSetProductNomenclatures)]
        public void SetPackedBeerNomenclatures(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Nomenclature}\" PackedBeer.");

                var menuItemProductInfos = kegTapAndAmountDbOperations.Value.GetPackedBeerAlcoholMenuItemProductInfos();

                UpdateMenuItemProductInfos(viewManager, menuItemProductInfos, UIResources.PackedBeerAlcoholProductsChanged, UIResources.PackedBeerNomenclature);
            }
            catch (Exception e)
            {
                log.Value.Error($"Error while {nameof(SetPackedBeerNomenclatures)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Maps product ids to display names. Ids with no name found are left out, which is why
        /// callers check ContainsKey before reading.
        /// </summary>
        public Dictionary<Guid, string> GetProductIdWithName(IReadOnlyCollection<Guid> productIds)
        {
            // Duplicate ids are removed first, so each product is looked up once. Example: [A, A,
            // B] leads to two lookups.
            productIds = productIds.Distinct().ToList();

            var productIdWithName = new Dictionary<Guid, string>();

            // Without UseVersionWithLoadTTK, names come only from the host's products, and ids the
            // host cannot resolve are skipped.
            if (!configService.Value.GetConfig().UseVersionWithLoadTTK)
            {
                foreach (var productId in productIds)
                {
                    var product = PluginContext.Operations.TryGetProductById(productId);

                    if (product != null)
                    {
                        productIdWithName[product.Id] = product.Name;
                    }
                }

                return productIdWithName;
            }

            // With UseVersionWithLoadTTK, names from the keg menu-item infos come first, and the
            // host product name is used as the fallback.
            var menuItemProductNames = kegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos();

            foreach (var productId in productIds)
            {
                // The first info whose RawProductId matches supplies RawProductName. Example: if A
                // has an info and B does not, A gets its raw name and B gets the host product's
                // Name, or no entry at all if TryGetProductById returns null.
                var menuItemProduct = menuItemProductNames
                    .FirstOrDefault(p => p.RawProductId == productId);

                if (menuItemProduct != null)
                {
                    productIdWithName[menuItemProduct.RawProductId] = menuItemProduct.RawProductName;
                }
                else
                {
                    var product = PluginContext.Operations.TryGetProductById(productId);

                    if (product != null)
                    {
                        productIdWithName[product.Id] = product.Name;
                    }
                }
            }

            return productIdWithName;
        }

        #endregion

        #region DI

        /// <summary>
        /// Each service is resolved from the container on the first .Value access and then reused
        /// by this instance. Lazy's default mode runs each factory once even when accessed from
        /// several threads, which covers the thread-pool callbacks above.
        /// </summary>
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        private readonly Lazy<IDraughtBeerOperations> draughtBeerOperations = new Lazy<IDraughtBeerOperations>(() => ContainerService.Instance.Resolve<IDraughtBeerOperations>());
        private readonly Lazy<ICommonMarkDbOperations> commonMarkOperations = new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
        private readonly Lazy<DecimalHelper> decimalHelper = new Lazy<DecimalHelper>(() => ContainerService.Instance.Resolve<DecimalHelper>());
        private readonly Lazy<IChestnyZnakExchangeManager> chestnyZnakExchangeManager = new Lazy<IChestnyZnakExchangeManager>(() => ContainerService.Instance.Resolve<IChestnyZnakExchangeManager>());
        private readonly Lazy<ICreationBeerEgaisWriteOffActsManager> creationBeerEgaisWriteOffActsManager = new Lazy<ICreationBeerEgaisWriteOffActsManager>(() => ContainerService.Instance.Resolve<ICreationBeerEgaisWriteOffActsManager>());
        private readonly Lazy<IPackedBeerMarkSaleDbOperations> packedBeerMarkSaleDbOperations = new Lazy<IPackedBeerMarkSaleDbOperations>(() => ContainerService.Instance.Resolve<IPackedBeerMarkSaleDbOperations>());

        #endregion
    }
}
