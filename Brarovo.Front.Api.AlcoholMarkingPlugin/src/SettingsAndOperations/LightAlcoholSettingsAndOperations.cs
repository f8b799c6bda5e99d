/*
 * Gives the back-office screens for tap-poured and packaged beer as parameterless actions on a
 * view manager, each tagged with a SettingOrOperation value. One group opens list windows for
 * marking documents, taps, pour amounts and packaged-beer sales. These windows get refresh, send,
 * delete, recreate and write-off callbacks, and the callbacks read and reassign the lists that
 * were loaded when the window opened. A second group edits taps, amounts and the keg or
 * packaged-beer product lists through the keg, tap and amount store. A third group reads one
 * config value, asks the user for a new one, and writes it back through UpdateConfig for the
 * current terminal. Most actions follow the same order: read, prompt, treat null input as a cancel
 * that is only logged, apply, log, confirm. Any exception is logged with its nested messages and
 * shown as an error popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Amounts;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Taps;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    /// <summary>
    /// Every action here gets its services from the single dependency bundle held in deps. It gets
    /// the config plumbing from the base class, including the terminal used as the UpdateConfig
    /// key.
    /// </summary>
    public sealed class LightAlcoholSettingsAndOperations : BaseSettingsAndOperations
    {
        /// <summary>
        /// Bundle of services behind this screen: the stores, the exchange manager, the window
        /// shower, the log and the config service. Each is reached through .Value at the point of
        /// use.
        /// </summary>
        private readonly ILightAlcoholSettingsAndOperationsDependencies deps;

        /// <summary>
        /// The base part gets its own dependency bundle. This class keeps only the beer-specific
        /// bundle.
        /// </summary>
        public LightAlcoholSettingsAndOperations(IBaseSettingsAndOperationsDependencies baseDeps,
            ILightAlcoholSettingsAndOperationsDependencies deps)
            : base(baseDeps)
        {
            this.deps = deps;
        }

        /// <summary>
        /// Opens the window that lists draught-beer marking documents. Each row shows the product
        /// name and the newest withdrawal document linked to it. The window gets callbacks to
        /// refresh the list, send, delete, recreate and run the write-off check.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.ShowDraftBeerDocuments)]
        public void ShowDraftBeerDocuments(IViewManager viewManager)
        {
            try
            {
                // This list and the withdrawal list below are captured by the refresh and recreate
                // callbacks. A refresh reassigns both, so a later recreate searches the reloaded
                // data and not the snapshot taken when the window opened.
                var documents = deps.KegTapAndAmountDbOperations.Value.GetAllDocuments();
                // Withdrawal documents point back to their tap document through
                // ConnectToTapDocumentId. Several can point to the same document, so each lookup
                // below keeps only the one with the latest RequestDateTime.
                var withdrawalDocuments = deps.CommonMarkOperations.Value.GetAllWithdrawalDocuments();

                // The shared error for the balance document type is read once for the first
                // display. The window can ask again later through the getter passed a few
                // arguments further on.
                var commonError = deps.ChestnyZnakExchangeManager.Value.GetCommonError(DocumentType.DraughtBeerBalance);

                // The id-to-name map is built once from the products of the first document list,
                // and the refresh callback reuses it. A document whose product is not in the map
                // gets a null name, hence the ContainsKey check in each projection.
                var kegAlcoholIdWithName = GetProductIdWithName(documents.Select(p => p.ProductId).ToList());
                // Arguments are passed by position, so their order must match the view model's
                // constructor: rows, refresh, error, error getter, send, delete, recreate,
                // write-off check, a flag, config service.
                deps.WindowsShower.Value.Show(
                    new DocumentsInfoViewModel(documents.Select(d =>
                    d.ToViewModel(kegAlcoholIdWithName.ContainsKey(d.ProductId) ? kegAlcoholIdWithName[d.ProductId] : null,
                       withdrawalDocuments.Where(doc => doc.ConnectToTapDocumentId == d.Id).OrderByDescending(doc => doc.RequestDateTime).FirstOrDefault()
                    )).ToList(),
                    () =>
                    {
                        // Refresh reloads both lists into the captured variables before
                        // projecting, so the recreate callback also sees the new data.
                        documents = deps.KegTapAndAmountDbOperations.Value.GetAllDocuments();
                        withdrawalDocuments = deps.CommonMarkOperations.Value.GetAllWithdrawalDocuments();
                        return documents.Select(d =>
                        d.ToViewModel(kegAlcoholIdWithName.ContainsKey(d.ProductId) ? kegAlcoholIdWithName[d.ProductId] : null,
                        withdrawalDocuments.Where(doc => doc.ConnectToTapDocumentId == d.Id).OrderByDescending(doc => doc.RequestDateTime).FirstOrDefault()
                        )).ToList();
                    },
                    commonError,
                    () => deps.ChestnyZnakExchangeManager.Value.GetCommonError(DocumentType.DraughtBeerBalance),
                    x =>
                    {
                        // Sending runs on a thread-pool task so the window does not wait. A
                        // failure there is only logged and never reaches the user as a popup.
                        Task.Run(() =>
                        {
                            try
                            {
                                deps.ChestnyZnakExchangeManager.Value.SendSelectedDocuments(x);
                            }
                            catch (Exception e)
                            {
                                deps.Log.Value.Error("Exception in SendSelectedDocuments()", e);
                            }
                        });
                    },
                    deps.ChestnyZnakExchangeManager.Value.DeleteSelectedDocument,
                    (recreateDocumentId) =>
                    {
                        // Config is read fresh on each recreate, so a change to the auto-create
                        // flag made while the window is open still takes effect here.
                        var config = deps.ConfigService.Value.GetConfig();
                        // SingleOrDefault gives null when the id is not found. The check below
                        // turns that into an exception that carries the localized not-found text.
                        var document = documents.SingleOrDefault(d => d.Id == recreateDocumentId);
                        // Takes the newest withdrawal document linked to the document being
                        // recreated. It stays null when none is linked.
                        var withdrawalDocument = withdrawalDocuments
                            .Where(d => d.ConnectToTapDocumentId == recreateDocumentId)
                            .OrderByDescending(d => d.RequestDateTime)
                            .FirstOrDefault();
                        // Recreate reports every refusal by throwing a message text. Showing that
                        // text is left to the code that called this callback.
                        if (document == null)
                        {
                            throw new Exception(UIResources.DocumentNotFound);
                        }

                        // A document in Error or ConnectionError can always be recreated. In any
                        // other state, the request is allowed only if the linked withdrawal
                        // document failed and auto-creation of withdrawals is on.
                        if (document.ChestnyZnakState != ChestnyZnakDocumentInfoState.Error && document.ChestnyZnakState !=
                            ChestnyZnakDocumentInfoState.ConnectionError)
                        {
                            // With auto-create off or no linked withdrawal, nothing can be
                            // recreated, so the message lists the states from which recreation is
                            // allowed.
                            if (!config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak || withdrawalDocument == null)
                            {
                                throw new Exception(string.Format(
                                    UIResources.CannotRecreateDocumentInStatusFormat,
                                    document.ChestnyZnakState.GetUserString(),
                                    ChestnyZnakDocumentInfoState.Error.GetUserString(),
                                    ChestnyZnakDocumentInfoState.ConnectionError.GetUserString(),
                                    ChestnyZnakDocumentInfoState.ManuallyResolved.GetUserString()));
                            }

                            // Example: document Done and withdrawal ConnectionError passes this
                            // check. Document Done and withdrawal Done is refused with the
                            // two-state message.
                            if (withdrawalDocument.State != ChestnyZnakDocumentInfoState.Error && withdrawalDocument.State != ChestnyZnakDocumentInfoState.ConnectionError)
                            {
                                throw new Exception(string.Format(
                                    UIResources.CannotRecreateDocumentsInStatusesFormat,
                                    document.ChestnyZnakState.GetUserString(),
                                    withdrawalDocument.State.GetUserString(),
                                    ChestnyZnakDocumentInfoState.Error.GetUserString(),
                                    ChestnyZnakDocumentInfoState.ConnectionError.GetUserString(),
                                    ChestnyZnakDocumentInfoState.ManuallyResolved.GetUserString()));
                            }
                        }

                        // Starts as the existing id and is replaced only if the document itself is
                        // rebuilt. The new withdrawal then links to whichever tap document is
                        // current.
                        var recreateDraughtBeerDocumentId = document.Id;
                        // Rebuilds the document from its own fields: product, mark, connect and
                        // expiry times, volume, and the old id. It takes the id it gets back.
                        if (document.ChestnyZnakState == ChestnyZnakDocumentInfoState.Error || document.ChestnyZnakState ==
                            ChestnyZnakDocumentInfoState.ConnectionError)
                        {
                            recreateDraughtBeerDocumentId = deps.KegTapAndAmountDbOperations.Value.RecreateDraughtBeerDocument(
                                document.ProductId, document.CommodityMark, document.ConnectDateTime, document.ExpirationDateTime,
                                document.Id, document.Volume);
                        }

                        // Unlike the guard above, this also accepts ManuallyResolved. Example:
                        // document Error, withdrawal ManuallyResolved, auto-create on gives a
                        // rebuilt document and a new withdrawal. The same withdrawal next to a
                        // Done document was already refused above.
                        if (config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak && withdrawalDocument != null &&
                            (withdrawalDocument.State == ChestnyZnakDocumentInfoState.Error ||
                             withdrawalDocument.State == ChestnyZnakDocumentInfoState.ConnectionError ||
                             withdrawalDocument.State == ChestnyZnakDocumentInfoState.ManuallyResolved))
                        {
                            // The stored marks are a JSON list of strings, and only the first mark
                            // goes into the new withdrawal. It is stamped with the current local
                            // time and linked to recreateDraughtBeerDocumentId.
                            deps.KegTapAndAmountDbOperations.Value.CreateDraughtBeerWithdrawalDocument(
                                JsonConverter.DeserializeFromString<List<string>>(withdrawalDocument.CommodityMarks).First(), 
                                DateTime.Now, recreateDraughtBeerDocumentId);
                        }

                        // Logged even when only the withdrawal was recreated. In that case the id
                        // is the unchanged original.
                        deps.Log.Value.Info($"Draught beer document [{recreateDraughtBeerDocumentId}] successfully recreated.");
                    },
                    x =>
                    {
                        // Same fire-and-forget pattern as sending. The write-off check for the
                        // selected documents runs in the background, and errors go only to the
                        // log.
                        Task.Run(() =>
                        {
                            try
                            {
                                deps.CreationBeerEgaisWriteOffActsManager.Value.CheckForEgaisSelectedDraughtBeerDocuments(x);
                            }
                            catch (Exception e)
                            {
                                deps.Log.Value.Error("Exception in CheckForEgaisSelectedDraughtBeerDocuments()", e);
                            }
                        });
                    },
                    true,
                    deps.ConfigService.Value
                    ));
            }
            catch (Exception e)
            {
                // Only failures while building or showing the window land here. Failures inside
                // the background callbacks are logged separately above.
                deps.Log.Value.Error($"Error while {nameof(ShowDraftBeerDocuments)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Hands the whole flow to the draught-beer operations service. No try/catch wraps it here.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.ConnectingKegToTap)]
        public void ConnectingKegToTap(IViewManager viewManager)
        {
            deps.DraughtBeerOperations.Value.ConnectingKegToTap(viewManager);
        }

        /// <summary>
        /// Detaches the keg from a tap the user picks. It refuses, with a popup, when the tap has
        /// no product.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.DisconnectingKegFromTap)]
        public void DisconnectingKegFromTap(IViewManager viewManager)
        {
            try
            {
                // Null means either no taps are configured (ChooseTapFromDb has already shown that
                // error) or the user made no choice. Both end with only a log line.
                var selectedTap = ChooseTapFromDb(viewManager, UIResources.TapOperationDisconnectingKegFromTap);

                if (selectedTap == null)
                {
                    deps.Log.Value.Info($"{nameof(DisconnectingKegFromTap)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // The tap is read again by id, and its current ProductId decides whether anything
                // is connected.
                var tap = deps.KegTapAndAmountDbOperations.Value.GetTapById(selectedTap.Id);
                if (tap.ProductId == null)
                {
                    deps.Log.Value.Info($"{nameof(DisconnectingKegFromTap)}: tap [{selectedTap.Name}] is not connected, nothing to disconnect.");
                    viewManager.ShowErrorPopup(string.Format(UIResources.TapIsNotConnectedErrorFormat, selectedTap.Name));
                    return;
                }

                // The store call, the log line and the popup run only after the connected check
                // has passed.
                deps.KegTapAndAmountDbOperations.Value.RemoveKegFromTap(selectedTap.Id);
                deps.Log.Value.Info($"Cleared tap [{selectedTap.Id}] - [{selectedTap.Name}].");
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.TapIsDisconnectedFormat, selectedTap.Name));
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(DisconnectingKegFromTap)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Adds a tap under a name typed on the on-screen keyboard.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.AddTap)]
        public void AddTap(IViewManager viewManager)
        {
            try
            {
                // The keyboard opens with no preset text.
                var tapName = viewManager.ShowKeyboard(UIResources.EnterTapName);

                // Null, empty and whitespace-only names all count as cancel, so a blank tap name
                // is never stored.
                if (string.IsNullOrWhiteSpace(tapName))
                {
                    deps.Log.Value.Info($"{nameof(AddTap)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                deps.KegTapAndAmountDbOperations.Value.AddTap(tapName);
                deps.Log.Value.Info($"Added tap [{tapName}].");
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.TapAddedFormat, tapName));
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(AddTap)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Deletes a tap the user picks. A tap that still has a product is removed only after an
        /// OK/Cancel warning; an empty tap is removed without asking.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.RemoveTap)]
        public void RemoveTap(IViewManager viewManager)
        {
            try
            {
                var selectedTap = ChooseTapFromDb(viewManager, UIResources.TapOperationRemoveTap);

                if (selectedTap == null)
                {
                    deps.Log.Value.Info($"{nameof(RemoveTap)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                var tap = deps.KegTapAndAmountDbOperations.Value.GetTapById(selectedTap.Id);
                // The warning is shown only when ProductId is set, because && stops evaluating
                // early. Cancel there ends the action with the same log text as an empty choice.
                if (tap.ProductId != null && !viewManager.ShowOkCancelPopup(UIResources.Warning, string.Format(UIResources.RemoveConnectedTapErrorFormat, selectedTap.Name)))
                {
                    deps.Log.Value.Info($"{nameof(RemoveTap)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                deps.KegTapAndAmountDbOperations.Value.RemoveTap(selectedTap.Id);
                deps.Log.Value.Info($"Removed tap [{selectedTap.Id}] - [{selectedTap.Name}].");
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.TapRemovedFormat, selectedTap.Name));
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(RemoveTap)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Renames a tap the user picks. The keyboard is pre-filled with the current name.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.EditTap)]
        public void EditTap(IViewManager viewManager)
        {
            try
            {
                var selectedTap = ChooseTapFromDb(viewManager, UIResources.TapOperationEditTap);

                if (selectedTap == null)
                {
                    deps.Log.Value.Info($"{nameof(EditTap)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // The second argument pre-fills the keyboard, so confirming without edits writes
                // the same name back.
                var newTapName = viewManager.ShowKeyboard(UIResources.EnterTapName, selectedTap.Name);

                if (string.IsNullOrWhiteSpace(newTapName))
                {
                    deps.Log.Value.Info($"{nameof(EditTap)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                deps.KegTapAndAmountDbOperations.Value.EditTapName(selectedTap.Id, newTapName);
                deps.Log.Value.Info($"Edited tap [{selectedTap.Id}] - from [{selectedTap.Name}] to [{newTapName}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.TapNameChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(EditTap)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Opens the taps window. Each tap appears with its product name and latest document, and
        /// each row gets a callback that detaches its keg.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.ShowTapInfo)]
        public void ShowTapInfo(IViewManager viewManager)
        {
            try
            {
                // Only taps that currently have a product add ids to the name map. The map is
                // built once when the window opens and reused by every refresh.
                var kegAlcoholIdWithName = GetProductIdWithName(deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps()
                    .Where(t => t.ProductId.HasValue).Select(t => t.ProductId.Value).ToList());

                // The same builder serves the first display and the refresh callback.
                // RemoveKegFromTap is passed as a method group to act on a tap id.
                deps.WindowsShower.Value.Show(
                    new TapsInfoViewModel(
                        GetTapViewModels(kegAlcoholIdWithName),
                        () => GetTapViewModels(kegAlcoholIdWithName),
                        RemoveKegFromTap)
                );
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(ShowTapInfo)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Builds one view model per tap. Each gets the product name from the given map, or null,
        /// and the newest document sharing the tap's commodity mark.
        /// </summary>
        private IReadOnlyCollection<ITapViewModel> GetTapViewModels(Dictionary<Guid, string> kegAlcoholIdWithName)
        {
            var taps = deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps();
            var documents =
                deps.KegTapAndAmountDbOperations.Value.GetDocumentsByCommodityMark(taps.Select(t => t.CommodityMark)
                    .ToList());

            var tapViewModels = new List<ITapViewModel>();
            foreach (var tap in taps)
            {
                string productName = null;
                if (tap.ProductId.HasValue)
                {
                    if (kegAlcoholIdWithName.ContainsKey(tap.ProductId.Value))
                    {
                        productName = kegAlcoholIdWithName[tap.ProductId.Value];
                    }
                }

                // Several documents can share a mark, so the one with the latest ConnectDateTime
                // wins, and RequestDateTime breaks ties. Example: two documents connected at the
                // same minute resolve to the one requested later.
                var document = documents
                    .Where(d => d.CommodityMark == tap.CommodityMark)
                    .OrderByDescending(i => i.ConnectDateTime)
                    .ThenByDescending(i => i.RequestDateTime)
                    .FirstOrDefault();
                tapViewModels.Add(tap.ToViewModel(document, productName));
            }

            return tapViewModels;
        }

        /// <summary>
        /// Shows the tap chooser. When no taps exist it shows the not-configured error and returns
        /// null itself, so callers treat null as the end of the action.
        /// </summary>
        private ITapKegEntityItem ChooseTapFromDb(IViewManager viewManager, string title = null)
        {
            var taps = deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps();

            // Without this check the chooser would open on an empty list.
            if (!taps.Any())
            {
                viewManager.ShowErrorPopup(UIResources.TapsNotConfiguredError);
                return null;
            }

            return deps.DraughtBeerOperations.Value.ChooseTap(viewManager, taps, title);
        }

        /// <summary>
        /// Loads the keg menu-item product infos and hands them to the base class's shared update
        /// routine with the keg-specific success text.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetNomenclaturesVersionWithLoadTTK)]
        public void SetNomenclaturesVersionWithLoadTTK(IViewManager viewManager)
        {
            try
            {
                var infos = deps.KegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos();
                UpdateMenuItemProductInfos(viewManager, infos, UIResources.KegAlcoholProductsChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetNomenclaturesVersionWithLoadTTK)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Edits the Inn config value as free text, pre-filled with the current value.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetChestnyZnakInn)]
        public void SetChestnyZnakInn(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var currentInn = config.Inn;

                var inputResult = viewManager.ShowKeyboard(UIResources.EnterInn, currentInn);
                // Only null counts as cancel. Unlike tap names, an empty or whitespace string is
                // accepted and stored as the new value.
                if (inputResult == null)
                {
                    deps.Log.Value.Info($"{nameof(SetChestnyZnakInn)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // UpdateConfig applies the lambda to the config it passes in as actual, keyed by
                // the terminal's id and main-terminal flag. The log line uses the value read
                // before the prompt as the old value.
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.Inn = inputResult;
                    }, false);
                deps.Log.Value.Info($"Inn changed from [{currentInn}] to [{inputResult}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.InnChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetChestnyZnakInn)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Same prompt, null-cancel and UpdateConfig sequence as the Inn setting, applied to Kpp.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetChestnyZnakKpp)]
        public void SetChestnyZnakKpp(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var currentKpp = config.Kpp;

                var inputResult = viewManager.ShowKeyboard(UIResources.EnterKpp, currentKpp);
                if (inputResult == null)
                {
                    deps.Log.Value.Info($"{nameof(SetChestnyZnakKpp)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.Kpp = inputResult;
                    }, false);
                deps.Log.Value.Info($"Kpp changed from [{currentKpp}] to [{inputResult}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.KppChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetChestnyZnakKpp)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Same prompt, null-cancel and UpdateConfig sequence as the Inn setting, applied to
        /// FiasId.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetFiasId)]
        public void SetFiasId(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var currentFiasId = config.FiasId;

                var inputResult = viewManager.ShowKeyboard(UIResources.EnterFiasId, currentFiasId);
                if (inputResult == null)
                {
                    deps.Log.Value.Info($"{nameof(SetFiasId)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.FiasId = inputResult;
                    }, false);
                deps.Log.Value.Info($"FiasId changed from [{currentFiasId}] to [{inputResult}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.FiasIdChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetFiasId)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Lets the user pick a signing certificate from the local store and saves its full subject
        /// name and expiry date. This is allowed only on the main terminal.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetCertificateName)]
        public void SetCertificateName(IViewManager viewManager)
        {
            try
            {
                var hostTerminalSettings = deps.PluginOperations.Value.GetHostTerminalSettings();
                // On other terminals the action stops with a warning before reading config or the
                // certificate store.
                if (!hostTerminalSettings.IsMainTerminal)
                {
                    deps.Log.Value.Info($"{nameof(SetCertificateName)}: rejected: the certificate can be set only on the main terminal.");
                    viewManager.ShowOkPopup(UIResources.Warning, UIResources.SetCertificateOnlyOnMainTerminal);
                    return;
                }

                var config = deps.ConfigService.Value.GetConfig();
                var currentCertificateName = config.CertificateName;
                var currentCertificateExpiration = config.CertificateExpiration;

                // Certificates come from the signer helper. An empty result stops the action with
                // an error, so the chooser never opens on an empty list.
                var certificates = Signer.GetSignerCertificates();
                if (!certificates.Any())
                {
                    deps.Log.Value.Info($"{nameof(SetCertificateName)}: rejected: no certificates found in the certificate storage.");
                    viewManager.ShowErrorPopup(UIResources.CertificatesForConfigNotFound);
                    return;
                }

                // Each button shows the name, the owner followed by "; " when one is present, and
                // the expiry date. The preselected item must match the stored subject; when an
                // expiry is also stored it must match too, which singles out one of several
                // certificates sharing a subject.
                var inputResult = viewManager.ShowChooserPopup(UIResources.EnterCertificate, 
                    certificates, 
                    i => $"{i.Name}{Environment.NewLine}{(string.IsNullOrWhiteSpace(i.FullNameOwner) ? string.Empty : i.FullNameOwner + "; ")}{UIResources.ValidOn} {i.ExpirationDate:dd.MM.yyy}",
                    certificates.FirstOrDefault(c => c.FullSubjectName == currentCertificateName && (currentCertificateExpiration != null ? c.ExpirationDate == currentCertificateExpiration : true)),
                    ButtonWidth.Full);
                if (inputResult == null)
                {
                    deps.Log.Value.Info($"{nameof(SetCertificateName)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // Subject and expiry are written together, so a later visit can preselect exactly
                // this certificate.
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.CertificateName = inputResult.FullSubjectName;
                        actual.CertificateExpiration = inputResult.ExpirationDate;
                    }, false);
                deps.Log.Value.Info($"CertificateName changed from [{currentCertificateName}] to [{inputResult.FullSubjectName}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.CertificateChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetCertificateName)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Sets the exchange period in minutes. It accepts only numbers that the base class's
        /// TryInputNumberInRange allows for the bounds 5 and 60.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetPeriodMinutesChestnyZnakDataExchange)]
        public void SetPeriodMinutesChestnyZnakDataExchange(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var currentPeriodMinutes = config.PeriodMinutesChestnyZnakDataExchange;

                // On false the action returns without logging or saving. Reporting bad or
                // cancelled input is left to TryInputNumberInRange.
                if (!TryInputNumberInRange(viewManager, UIResources.EnterChestnyZnakDataExchangePeriodMinutes, currentPeriodMinutes, 5, 60, out var periodMinutes))
                {
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.PeriodMinutesChestnyZnakDataExchange = periodMinutes;
                    }, false);
                deps.Log.Value.Info($"PeriodMinutesChestnyZnakDataExchange changed from [{currentPeriodMinutes}] to [{periodMinutes}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.ChestnyZnakDataExchangePeriodMinutesChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetPeriodMinutesChestnyZnakDataExchange)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Sets the storage-days limit through the same range-checked input, here with bounds 30
        /// and 365.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetStorageDaysLimit)]
        public void SetStorageDaysLimit(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var currentStorageDaysLimit = config.StorageDaysLimit;

                // As above, a false result leaves the stored limit unchanged.
                if (!TryInputNumberInRange(viewManager, UIResources.EnterStorageDaysLimit, currentStorageDaysLimit, 30, 365, out var storageDaysLimit))
                {
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.StorageDaysLimit = storageDaysLimit;
                    }, false);
                deps.Log.Value.Info($"StorageDaysLimit changed from [{currentStorageDaysLimit}] to [{storageDaysLimit}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.StorageDaysLimitChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetStorageDaysLimit)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Edits the V3 address as free text. Null cancels, and an empty string is stored as
        /// entered.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetChestnyZnakAddressV3)]
        public void SetChestnyZnakAddressV3(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var currentChestnyZnakAddressV3 = config.ChestnyZnakAddressV3;

                var inputResult = viewManager.ShowKeyboard(UIResources.EnterChestnyZnakAddressV3, currentChestnyZnakAddressV3);

                if (inputResult == null)
                {
                    deps.Log.Value.Info($"{nameof(SetChestnyZnakAddressV3)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.ChestnyZnakAddressV3 = inputResult;
                    }, false);
                deps.Log.Value.Info($"ChestnyZnakAddressV3 changed from [{currentChestnyZnakAddressV3}] to [{inputResult}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.ChestnyZnakAddressChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetChestnyZnakAddressV3)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Same as the V3 address, for ChestnyZnakAddressV4. Both share the same success message.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetChestnyZnakAddressV4)]
        public void SetChestnyZnakAddressV4(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var currentChestnyZnakAddressV4 = config.ChestnyZnakAddressV4;

                var inputResult = viewManager.ShowKeyboard(UIResources.EnterChestnyZnakAddressV4, currentChestnyZnakAddressV4);

                if (inputResult == null)
                {
                    deps.Log.Value.Info($"{nameof(SetChestnyZnakAddressV4)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.ChestnyZnakAddressV4 = inputResult;
                    }, false);
                deps.Log.Value.Info($"ChestnyZnakAddressV4 changed from [{currentChestnyZnakAddressV4}] to [{inputResult}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.ChestnyZnakAddressChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetChestnyZnakAddressV4)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Picks the discount type used for rounding and stores its id.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetRoundingDiscount)]
        public void SetRoundingDiscount(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                // Only discount types with all four flags set qualify: selective, active, flexible
                // sum, manual. They are sorted by name for the chooser.
                var discounts = deps.PluginOperations.Value.GetDiscountTypes()
                    .Where(i => i.CanApplySelectively && i.IsActive && i.DiscountByFlexibleSum && i.CanApplyManually)
                    .OrderBy(x => x.Name).ToList();

                // The type whose id matches the stored DiscountForRoundingId is preselected. With
                // no match, FirstOrDefault gives null.
                var result = viewManager.ShowChooserPopup(UIResources.SelectDiscountForRounding, discounts, i => i.Name,
                    discounts.FirstOrDefault(d => d.Id == config.DiscountForRoundingId));

                // A null result is logged as a cancel, or as "no suitable discounts" when the list
                // was empty. The empty case also shows a message to the user.
                if (result == null)
                {
                    deps.Log.Value.Info($"{nameof(SetRoundingDiscount)}: finished without changes ({(discounts.Any() ? "cancelled by user" : "no suitable discounts")}).");
                    if (!discounts.Any())
                    {
                        viewManager.ShowOkPopup(UIResources.Message, UIResources.PossibleDiscountForRoundingNotFound);
                    }
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.DiscountForRoundingId = result.Id;
                    }, false);
                deps.Log.Value.Info($"RoundingDiscount changed to [{result.Name}].");
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.DiscountForRoundingChanged, result.Name));
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetRoundingDiscount)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Lets the user tick which active products needing beer marking count as keg products. It
        /// then saves only the difference from the stored list.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetKegNomenclatures)]
        public void SetKegNomenclatures(IViewManager viewManager)
        {
            try
            {
                // The current keg product list is used twice: to pre-tick items in the selection
                // window and as the old set for the diff.
                var selectedProducts = deps.KegTapAndAmountDbOperations.Value.GetAllKegAlcoholProducts();

                // Only active products passing IsNomenclatureNeedBeerMarking are offered. Each one
                // is pre-ticked when its id is already stored.
                var productsSelectionViewModel = new ProductsSelectionViewModel(
                    deps.PluginOperations.Value.GetActiveProducts()
                        .Where(product => product.IsNomenclatureNeedBeerMarking()).Select(p =>
                            p.ToViewModel(selectedProducts.Any(s => s.ProductId == p.Id))).ToList()
                );

                deps.WindowsShower.Value.Show(productsSelectionViewModel);

                // Result is read once Show returns.
                var newSelectedProducts = productsSelectionViewModel.Result;

                // Null means cancel. A non-null empty result is a real choice and removes every
                // stored product.
                if (newSelectedProducts == null)
                {
                    deps.Log.Value.Info($"{nameof(SetKegNomenclatures)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // Set difference new minus old. Example: stored {A, B}, chosen {B, C} gives add
                // {C} here and remove {A} below, while B is left untouched.
                var productIdsToAdd = new List<Guid>();
                foreach (var newSelectedProduct in newSelectedProducts)
                {
                    if (selectedProducts.All(p => p.ProductId != newSelectedProduct.ProductId))
                    {
                        productIdsToAdd.Add(newSelectedProduct.ProductId);
                    }
                }

                // Set difference old minus new. Products no longer ticked are collected here for
                // removal.
                var productIdsToRemove = new List<Guid>();
                foreach (var oldSelectedProduct in selectedProducts)
                {
                    if (newSelectedProducts.All(p => p.ProductId != oldSelectedProduct.ProductId))
                    {
                        productIdsToRemove.Add(oldSelectedProduct.ProductId);
                    }
                }

                // Both lists go to the store in one call, even when both are empty.
                deps.KegTapAndAmountDbOperations.Value.UpdateKegAlcoholProducts(productIdsToAdd, productIdsToRemove);
                deps.Log.Value.Info("Nomenclature updated successful.");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.KegAlcoholProductsChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetKegNomenclatures)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Small menu for pour amounts. Add is always offered; remove and view appear only when at
        /// least one amount exists.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.ShowAmountOperations)]
        public void ShowAmountOperations(IViewManager viewManager)
        {
            try
            {
                // Checking this first keeps remove and view off the menu when there is nothing to
                // act on.
                var containsAmounts = deps.KegTapAndAmountDbOperations.Value.GetAllAmounts().Any();

                var operations = new List<(string operation, Action<IViewManager> action)>();

                // Add is the first entry, so it is also the preselected one passed to the chooser.
                operations.Add((UIResources.AmountOperationAddAmount, AddAmount));

                if (containsAmounts)
                {
                    operations.Add((UIResources.AmountOperationRemoveAmount, RemoveAmount));
                    operations.Add((UIResources.AmountOperationShowAmountInfo, ShowAmountInfo));
                }

                // The chooser returns a (label, action) tuple, and only its action is used. Each
                // entry's action is one of the private amount methods below.
                var operation = viewManager
                    .ShowChooserPopup(UIResources.AmountOperationsTitle, operations, i => i.operation, operations.First(), ButtonWidth.Half).action;

                // The null-conditional call means a tuple whose action is null runs nothing.
                operation?.Invoke(viewManager);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(ShowAmountOperations)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Reads a pour amount from the keyboard, parses it and rejects duplicates before storing
        /// it.
        /// </summary>
        private void AddAmount(IViewManager viewManager)
        {
            try
            {
                var newAmountStr = viewManager.ShowKeyboard(UIResources.EnterAmount);
                if (newAmountStr == null)
                {
                    deps.Log.Value.Info($"{nameof(AddAmount)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                // Text that does not parse is rejected with an error popup and a log line that
                // includes the raw input.
                if (!deps.DecimalHelper.Value.TryParseWithInvariantSeparator(newAmountStr, out var amount))
                {
                    deps.Log.Value.Info($"{nameof(AddAmount)}: rejected: the entered amount [{newAmountStr}] is not a number.");
                    viewManager.ShowErrorPopup(UIResources.AmountEnteredIncorrectlyError);
                    return;
                }

                // Duplicates are found by numeric equality of the parsed value. Example: with 0.5
                // stored, input that parses to 0.500 is refused as a duplicate.
                if (deps.KegTapAndAmountDbOperations.Value.GetAllAmounts().Any(a => a.Value == amount))
                {
                    deps.Log.Value.Info($"{nameof(AddAmount)}: rejected: the amount [{amount}] already exists.");
                    viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.DuplicatedAmountFormat, amount));
                    return;
                }

                deps.KegTapAndAmountDbOperations.Value.AddAmount(amount);
                deps.Log.Value.Info($"Added amount [{newAmountStr}].");
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.AmountAddedFormat, amount));
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(AddAmount)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Removes the amount the user picks in ChooseAmount. A null choice is logged as a cancel.
        /// </summary>
        private void RemoveAmount(IViewManager viewManager)
        {
            try
            {
                var selectedAmount = ChooseAmount(viewManager, UIResources.AmountOperationRemoveAmount);
                if (selectedAmount == null)
                {
                    deps.Log.Value.Info($"{nameof(RemoveAmount)}: finished without changes (cancelled by user or nothing selected).");
                    return;
                }

                deps.KegTapAndAmountDbOperations.Value.RemoveAmount(selectedAmount.Id);
                deps.Log.Value.Info($"Removed amount [{selectedAmount.Id}] - [{selectedAmount.Value}].");
                viewManager.ShowOkPopup(UIResources.Message, string.Format(UIResources.AmountRemovedFormat, selectedAmount.Value));
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(RemoveAmount)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Shows all amounts in ascending order in a read-only info window.
        /// </summary>
        private void ShowAmountInfo(IViewManager viewManager)
        {
            try
            {
                // Sorted here so the window shows amounts smallest first.
                var amounts = deps.KegTapAndAmountDbOperations.Value.GetAllAmounts().OrderBy(i => i.Value).ToList();

                deps.WindowsShower.Value.Show(new AmountsInfoViewModel(amounts.Select(x => x.ToViewModel()).ToArray()));
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(ShowAmountInfo)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }


        /// <summary>
        /// Amount chooser shared by the remove action. The title defaults to the generic select
        /// text when none is given.
        /// </summary>
        private IAmountEntityItem ChooseAmount(IViewManager viewManager, string title = null)
        {
            var amounts = deps.KegTapAndAmountDbOperations.Value.GetAllAmounts();

            // Sorted ascending so the default selection, amounts.FirstOrDefault(), is the smallest
            // amount.
            amounts = amounts.OrderBy(x => x.Value).ToList();

            // Labels use F3, three fractional digits. Example: 0.5 is shown with 500 after the
            // culture's decimal separator.
            return viewManager.ShowChooserPopup(title ?? UIResources.SelectAmount, amounts,
                i => i.Value.ToString("F3"), amounts.FirstOrDefault());
        }

        /// <summary>
        /// Opens the packaged-beer sale list. Rows are named through the product lookup, and the
        /// window gets refresh and write-off callbacks.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.ShowPackedBeerMarkSalesInfo)]
        public void ShowPackedBeerMarkSalesInfo(IViewManager viewManager)
        {
            try
            {
                // Captured by the refresh lambda, which reassigns it with each reload.
                var documents = deps.PackedBeerMarkSaleDbOperations.Value.GetAllPackedBeerMarkSales();
                deps.WindowsShower.Value.Show(
                    new PackedBeerMarkSalesInfoViewModel(documents.Select(d => d.ToViewModel(
                            deps.PluginOperations.Value.TryGetProductById(d.ProductId)?.Name ?? UIResources.DishNotFound))
                        .ToList(),
                    () =>
                    {
                        // Each refresh looks up every sale's product name again. A product that
                        // cannot be found shows the DishNotFound text instead of leaving the name
                        // null.
                        documents = deps.PackedBeerMarkSaleDbOperations.Value.GetAllPackedBeerMarkSales();
                        return documents.Select(d => d.ToViewModel(
                                deps.PluginOperations.Value.TryGetProductById(d.ProductId)?.Name ?? UIResources.DishNotFound))
                            .ToList();

                    },
                    x =>
                    {
                        // Write-off acts for the selected sales are created on a background task.
                        // Failures are only logged.
                        Task.Run(() =>
                        {
                            try
                            {
                                deps.CreationBeerEgaisWriteOffActsManager.Value.CreatePackedBeerEgaisWriteOffActs(x);
                            }
                            catch (Exception e)
                            {
                                deps.Log.Value.Error("Exception in CreatePackedBeerEgaisWriteOffActs()", e);
                            }
                        });
                    }, deps.ConfigService.Value
                ));

            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(ShowPackedBeerMarkSalesInfo)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Toggles whether packaged-beer write-off acts are sent. The change happens only after an
        /// OK/Cancel confirmation whose wording depends on the current value.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetIsSendPackedBeerEgaisWriteOffActs)]
        public void SetIsSendPackedBeerEgaisWriteOffActs(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                // The label names the opposite of the current state, which is what the user asked
                // for. It is only logged.
                var action = config.IsSendPackedBeerEgaisWriteOffActs
                    ? UIResources.IsNotSendPackedBeerEgaisWriteOffActs
                    : UIResources.IsSendPackedBeerEgaisWriteOffActs;
                deps.Log.Value.Info($"Pressed \"{action}\".");

                // Captured before the popup. The saved value is the inverse of this snapshot, not
                // of whatever the config holds when UpdateConfig runs.
                var oldValue = config.IsSendPackedBeerEgaisWriteOffActs;
                var confirmed = viewManager.ShowOkCancelPopup(
                    UIResources.EnterIsSendPackedBeerEgaisWriteOffActs,
                    oldValue
                        ? UIResources.ConfirmationChangeIsNotSendPackedBeerEgaisWriteOffActs
                        : UIResources.ConfirmationChangeIsSendPackedBeerEgaisWriteOffActs);
                if (!confirmed)
                {
                    deps.Log.Value.Info($"{nameof(SetIsSendPackedBeerEgaisWriteOffActs)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        // Example: stored true and confirmed gives false, with the "not send"
                        // message shown afterwards.
                        actual.IsSendPackedBeerEgaisWriteOffActs = !oldValue;
                    }, false);
                deps.Log.Value.Info($"IsSendPackedBeerEgaisWriteOffActs changed from [{oldValue}] to [{!oldValue}].");
                viewManager.ShowOkPopup(UIResources.Message, !oldValue
                    ? UIResources.SendPackedBeerEgaisWriteOffActsChanged
                    : UIResources.NotSendPackedBeerEgaisWriteOffActsChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetIsSendPackedBeerEgaisWriteOffActs)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Same confirmed toggle as the packaged-beer flag, applied to
        /// IsSendKegBeerEgaisWriteOffActs and its own texts.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetIsSendKegBeerEgaisWriteOffActs)]
        public void SetIsSendKegBeerEgaisWriteOffActs(IViewManager viewManager)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                var action = config.IsSendKegBeerEgaisWriteOffActs
                    ? UIResources.IsNotSendKegBeerEgaisWriteOffActs
                    : UIResources.IsSendKegBeerEgaisWriteOffActs;
                deps.Log.Value.Info($"Pressed \"{action}\".");

                var oldValue = config.IsSendKegBeerEgaisWriteOffActs;
                var confirmed = viewManager.ShowOkCancelPopup(
                    UIResources.EnterIsSendKegBeerEgaisWriteOffActs,
                    oldValue
                        ? UIResources.ConfirmationChangeIsNotSendKegBeerEgaisWriteOffActs
                        : UIResources.ConfirmationChangeIsSendKegBeerEgaisWriteOffActs);
                if (!confirmed)
                {
                    deps.Log.Value.Info($"{nameof(SetIsSendKegBeerEgaisWriteOffActs)}: cancelled by user, value not changed.");
                    return;
                }

                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual =>
                    {
                        actual.IsSendKegBeerEgaisWriteOffActs = !oldValue;
                    }, false);
                deps.Log.Value.Info($"IsSendKegBeerEgaisWriteOffActs changed from [{oldValue}] to [{!oldValue}].");
                viewManager.ShowOkPopup(UIResources.Message, !oldValue
                    ? UIResources.SendKegBeerEgaisWriteOffActsChanged
                    : UIResources.NotSendKegBeerEgaisWriteOffActsChanged);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetIsSendKegBeerEgaisWriteOffActs)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Same shared update routine as the keg version. It works on the packaged-beer menu-item
        /// infos and passes an extra title text.
        /// </summary>
        [SettingOrOperation(SettingsAndOperationsEnum.SetPackedBeerNomenclatures)]
        public void SetPackedBeerNomenclatures(IViewManager viewManager)
        {
            try
            {
                var infos = deps.KegTapAndAmountDbOperations.Value.GetPackedBeerAlcoholMenuItemProductInfos();
                // The fourth argument is the packaged-beer title text, which the keg variant does
                // not pass.
                UpdateMenuItemProductInfos(viewManager, infos, UIResources.PackedBeerAlcoholProductsChanged, UIResources.PackedBeerNomenclature);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while {nameof(SetPackedBeerNomenclatures)} button: {e.ExceptionMessages()}");
                viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Maps product ids to display names. Ids with no name found are left out, so callers must
        /// check ContainsKey.
        /// </summary>
        public Dictionary<Guid, string> GetProductIdWithName(IReadOnlyCollection<Guid> productIds)
        {
            // Duplicates are removed first, so each product is looked up once even when several
            // documents or taps share it.
            productIds = productIds.Distinct().ToList();
            var productIdWithName = new Dictionary<Guid, string>();
            // With UseVersionWithLoadTTK off, names come only from the plugin's product lookup.
            if (!deps.ConfigService.Value.GetConfig().UseVersionWithLoadTTK)
            {
                foreach (var productId in productIds)
                {
                    var product = deps.PluginOperations.Value.TryGetProductById(productId);
                    if (product != null)
                    {
                        productIdWithName[product.Id] = product.Name;
                    }
                }
            }
            else
            {
                // With it on, the keg menu-item infos are loaded once. An id found there as
                // RawProductId takes RawProductName, and the rest fall back to the product lookup.
                var alcoholInfos = deps.KegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos();
                foreach (var productId in productIds)
                {
                    // Only the first info per raw product id is used when several share it.
                    var info = alcoholInfos.FirstOrDefault(p => p.RawProductId == productId);
                    if (info != null)
                    {
                        productIdWithName[info.RawProductId] = info.RawProductName;
                        continue;
                    }
                    // Fallback for ids missing from the infos. Example: ids {X, Y} with only X in
                    // the infos gives X from the info and Y from the product lookup, or Y is left
                    // out if that lookup is null too.
                    var product = deps.PluginOperations.Value.TryGetProductById(productId);
                    if (product != null)
                    {
                        productIdWithName[product.Id] = product.Name;
                    }
                }
            }

            // The dictionary may be empty, for example when no ids were passed or none resolved.
            return productIdWithName;
        }

        /// <summary>
        /// Callback for the taps window. Unlike DisconnectingKegFromTap it shows no popup and
        /// reports problems by throwing.
        /// </summary>
        private void RemoveKegFromTap(Guid id)
        {
            // The tap is read again by id, because the window may show data older than the store.
            var tap = deps.KegTapAndAmountDbOperations.Value.GetTapById(id);
            if (tap == null)
            {
                throw new Exception(string.Format(UIResources.TapNotFoundErrorFormat));
            }
            // A tap with no product has nothing to detach, so the callback throws with the tap's
            // name in the message.
            if (tap.ProductId == null)
            {
                throw new Exception(string.Format(UIResources.TapIsNotConnectedErrorFormat, tap.Name));
            }

            // Only a tap that exists and has a product reaches this point. The clear is then
            // logged with the tap's id and name.
            deps.KegTapAndAmountDbOperations.Value.RemoveKegFromTap(id);
            deps.Log.Value.Info($"Cleared tap [{tap.Id}] - [{tap.Name}].");
        }
    }
}
