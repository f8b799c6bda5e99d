/*
 * Handles two interruptions of the inventarisation window: list products that become unavailable
 * in the plugin nomenclature, and loss of the connection to the main terminal. Every question and
 * message is shown by assigning PopupContent, and most flows clear it first so the new popup
 * replaces whatever is on screen. Connection signals reach ApplyMainTerminalConnectionState on the
 * UI thread and switch between HandleMainTerminalConnectionLost and
 * HandleMainTerminalConnectionRestored. Those two share isMainTerminalUnavailable,
 * popupBeforeMainTerminalConnectionLost, isMainTerminalConnectionLossLogged and
 * hasDraftChangesNotSavedWithoutMainTerminal. The unavailable-product questions share
 * confirmedUnavailableProductIds, which keeps products the user has already answered about from
 * being asked about again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Threading;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
	public sealed partial class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
	{
		#region Properties

		#region private

		private bool isStrongAlcoholNomenclatureEmpty;

		/// <summary>
		/// Набор неактуальных позиций открываемого черновика (ID и названия).
		/// </summary>
		private (List<Guid> ProductIds, List<string> ProductNames)? unavailableProductsAfterReload;
		/// <summary>
		/// Queried by IsStrongAlcoholNomenclatureEmptyNow after the user removes unavailable
		/// products, to decide whether the configuration message replaces the interrupted action.
		/// </summary>
		private readonly InventarisationProductAvailability productAvailability;

		/// <summary>
		/// Подключение к главному терминалу потеряно. Показывается попап ожидания,
		/// запись в черновик приостанавливается. После восстановления экран возвращается
		/// в состояние, в котором пользователь его оставил.
		/// </summary>
		private bool isMainTerminalUnavailable;

		/// <summary>
		/// Потеря подключения к главному терминалу уже записана в журнал для текущей потери.
		/// </summary>
		private bool isMainTerminalConnectionLossLogged;

		/// <summary>
		/// Название главного терминала, кэшированное при открытии.
		/// </summary>
		private string mainTerminalName;
		
		/// <summary>
		/// Попап, открытый на экране на момент потери связи: в него возвращается пользователь после восстановления связи,
		/// а экран при этом не сбрасывается.
		/// </summary>
		private object popupBeforeMainTerminalConnectionLost;

		/// <summary>
		/// Экран не сохранялся в черновик, пока была потеряна связь с главным терминалом,
		/// поэтому при восстановлении связи состояние сохраняется в черновик заново.
		/// </summary>
		private bool hasDraftChangesNotSavedWithoutMainTerminal;
		
		/// <summary>
		/// Every service used here (log, draft and bottling DB operations, config, lock watcher,
		/// plugin operations) is reached through a .Value member of this object.
		/// </summary>
		private readonly IInventarisationViewModelDependencies deps;
		private CompositeDisposable subscriptions;
		/// <summary>
		/// When null, OnMainTerminalConnectionChanged applies the state on the calling thread.
		/// </summary>
		private Dispatcher uiDispatcher;

		private readonly ScanningIndicator scanningIndicator;

		/// <summary>
		/// Both properties read and write the members of scanningIndicator, so a replacement set
		/// here is the one the indicator itself uses.
		/// </summary>
		internal Func<DateTime> UtcNow { get => scanningIndicator.UtcNow; set => scanningIndicator.UtcNow = value; }
		internal Action<TimeSpan, Action> ScheduleDelayed { get => scanningIndicator.ScheduleDelayed; set => scanningIndicator.ScheduleDelayed = value; }

		/// <summary>
		/// Once set, HandleMainTerminalConnectionLost logs and returns, and
		/// HandleMainTerminalConnectionRestored returns without changing any state.
		/// </summary>
		private bool isDisposed;
		private int bottleVolumesSum;
		private string operationMessage;
		internal IInventariseProduct selectedProduct;
		private bool isScanningCode;
		private bool isShowInventariseProducts;
		private bool isEditProductBottles;
		private ObservableCollection<IInventariseBottleVolume> bottleVolumes;
		private bool isAddProduct;
		
		/// <summary>
		/// Cleared, together with scannedExciseStamp, when the user closes the
		/// disabled-nomenclature warning, which drops the pending scan.
		/// </summary>
		internal string scannedEan;
		internal string scannedExciseStamp;

		private readonly InventarisationDraftStorage draftStorage;
		private readonly UserInputActivityTracker userActivity;

		/// <summary>
		/// Идентификатор терминала из захваченной блокировки черновика инвентаризации.
		/// </summary>
		private Guid lockOwnerTerminalId;

		/// <summary>
		/// Блокировка черновика потеряна: показывается сообщение о потере блокировки и окно закрывается.
		/// </summary>
		private bool isLockLost;

		/// <summary>
		/// Выполняется отправка черновика в ЕГАИС.
		/// </summary>
		private bool isSendingToEgais;

		/// <summary>
		/// Ожидается ответ пользователя на предложение перезагрузить данные после потери блокировки черновика.
		/// </summary>
		private bool isReloadConfirmationPending;

		private (bool IsFinish, Guid? EgaisErrorId) lockLostWhileReloadConfirmation;

		private HashSet<Guid> draftProductIdsBeforeSending;

		private (string Level, string Message)? unconfirmedWriteOffResult;

		private OkMessageViewModel unconfirmedWriteOffResultPopup;

		#endregion private

		#endregion Properties
		
		/// <summary>
		/// Lists the names in brackets, e.g. "A" and "B" become "[A], [B]". Unless
		/// isReplaceCurrentPopup is set, it only logs and returns when another popup is open, so
		/// afterAnswer never runs in that case. On "yes" the ids are remembered as confirmed; on
		/// "no" each product is removed from the list and the draft.
		/// </summary>
		private void AskAboutUnavailableDraftProducts(
			List<Guid> productIds, List<string> productNames, Action afterAnswer = null, bool isReplaceCurrentPopup = false)
		{
			if (isReplaceCurrentPopup)
			{
				// Clearing first lets the check below pass, so the question replaces the popup on
				// the screen.
				PopupContent = null;
			}
			if (PopupContent != null)
			{
				deps.Log.Value.Info("The unavailable draft products question is not shown because another popup is already open.");
				return;
			}
			PopupContent = new YesNoMessageViewModel(
				UIResources.Inventarisation,
				string.Format(UIResources.DraftProductsUnavailable,
					string.Join(", ", productNames.Select(n => "[" + n + "]"))),
				yes =>
				{
					deps.Log.Value.Info(yes ? "User chose to continue the inventarisation with unavailable products."
						: $"User chose to remove {productIds.Count} unavailable product(s) from the draft.");
					if (yes)
					{
						// This set is passed to GetNewlyUnavailable as the exclusion, so these
						// products are not asked about again while the window is open.
						confirmedUnavailableProductIds.UnionWith(productIds);
					}
					else
					{
						// Each product is removed from the screen list before the draft; an id no
						// longer in the list is still removed from the draft.
						foreach (var productId in productIds)
						{
							var product = InventariseProducts.FirstOrDefault(x => x.Id == productId);
							if (product != null)
							{
								InventariseProducts.Remove(product);
							}
							// The loop stops at the first lost lock: earlier products are already
							// removed, later ones stay, and neither ResetScanned nor afterAnswer
							// runs.
							if (TryRemoveDraftProduct(productId) == DraftWriteResult.LockLost)
							{
								deps.Log.Value.Warn(
									$"Removing unavailable products from the draft is interrupted: the inventarisation draft lock is lost (product '{productId}' was not removed).");
								return;
							}
						}
						IsShowInventariseProducts = InventariseProducts.Any();
						// An empty list with an empty strong alcohol nomenclature shows the
						// configuration message instead of repeating the action. A failed check
						// returns false, so the flow goes on as if products exist.
						if (!InventariseProducts.Any() && IsStrongAlcoholNomenclatureEmptyNow())
						{
							ShowStrongAlcoholProductsNotConfigured();
							return;
						}
					}
					ResetScanned();
					// For IsAskedAboutNewlyUnavailableProducts this is the interrupted action, so
					// it is retried only after the answer.
					afterAnswer?.Invoke();
				},
				UIResources.Approve,
				UIResources.Cancel);
		}

		/// <summary>
		/// Returns false on any failure, so callers carry on. A lost main terminal connection also
		/// puts the window into the waiting state.
		/// </summary>
		private bool IsStrongAlcoholNomenclatureEmptyNow()
		{
			try
			{
				return productAvailability.IsStrongAlcoholNomenclatureEmpty();
			}
			catch (Exception e) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
			{
				deps.Log.Value.Warn(
					"Failed to check the strong alcohol nomenclature after removing unavailable products: no connection to the main terminal. " + e.Message);
				HandleMainTerminalConnectionLost("checking the strong alcohol nomenclature");
				return false;
			}
			catch (Exception e)
			{
				deps.Log.Value.Error(
					"Failed to check the strong alcohol nomenclature after removing unavailable products. The start screen is shown.", e);
				return false;
			}
		}

		/// <summary>
		/// Returns true when a question was shown; the caller must stop its action then, because
		/// repeatAction runs after the answer. The question replaces any open popup.
		/// </summary>
		private bool IsAskedAboutNewlyUnavailableProducts(
			List<IStrongAlcoholProductForBottling> availableProducts, string actionDescription, Action repeatAction)
		{
			// Products whose ids are already in confirmedUnavailableProductIds are not reported
			// again.
			var newlyUnavailable = GetNewlyUnavailableProducts(availableProducts);
			if (!newlyUnavailable.Any())
			{
				return false;
			}

			deps.Log.Value.Warn(
				$"{newlyUnavailable.Count} product(s) of the inventarisation list became unavailable in the plugin nomenclature while the window is open: " +
				string.Join(", ", newlyUnavailable.Select(x => $"'{x.Name}' ({x.Id})")) + ". Asking the user before " + actionDescription + ".");
			AskAboutUnavailableDraftProducts(
				newlyUnavailable.Select(x => x.Id).ToList(), newlyUnavailable.Select(x => x.Name).ToList(), repeatAction, isReplaceCurrentPopup: true);
			return true;
		}

		private List<IInventariseProduct> GetNewlyUnavailableProducts(List<IStrongAlcoholProductForBottling> availableProducts)
		{
			return InventarisationProductAvailability.GetNewlyUnavailable(InventariseProducts, availableProducts, confirmedUnavailableProductIds);
		}

		/// <summary>
		/// Пустой справочник креп алкоголя и нет позиций на инвентаризацию: показывается явное сообщение о его настройке;
		/// при наличии позиций пользователь в окне закрывает их своими действиями.
		/// </summary>
		private void ShowStrongAlcoholProductsNotConfigured()
		{
			// A non-empty list or any bottle with a valid stamp keeps the window open: the OK only
			// closes the message. Otherwise the OK closes the window.
			if (InventariseProducts.Any() || BottleVolumes.Any(v => v.IsBottleStampValid()))
			{
				deps.Log.Value.Warn(
					$"No strong alcohol products are available in the plugin nomenclature. The inventarisation list has {InventariseProducts.Count} product(s): the window stays open.");
				PopupContent = new OkMessageViewModel(UIResources.Error, UIResources.StrongAlcoholProductsNotConfiguredError, () => { });
				return;
			}
			deps.Log.Value.Warn(
				"No strong alcohol products are available in the plugin nomenclature and the inventarisation window is empty: showing the configuration error, the window is closed after it.");
			PopupContent = new OkMessageViewModel(UIResources.Error, UIResources.StrongAlcoholProductsNotConfiguredError, DisposeAndClose);
		}

		/// <summary>
		/// Showed positions (<see cref="confirmedUnavailableProductIds"/>) are not asked about again.
		/// </summary>
		private void AskAboutUnavailableProductsBeforeInventarisation(List<IInventariseProduct> unavailableProducts)
		{
			// On either answer the ids become confirmed, so the next inventarisation attempt does
			// not stop at this question again. "Yes" proceeds directly; "no" leaves the list as it
			// is and resets scanning.
			var productIds = unavailableProducts.Select(x => x.Id).ToList();
			deps.Log.Value.Warn(
				$"{unavailableProducts.Count} product(s) of the inventarisation list became unavailable in the plugin nomenclature while the window is open: " +
				string.Join(", ", unavailableProducts.Select(x => $"'{x.Name}' ({x.Id})")) + ". Asking the user instead of the inventarisation confirmation.");
			// An unanswered confirmation already on the screen is replaced by this question.
			PopupContent = null;
			PopupContent = new YesNoMessageViewModel(
				UIResources.Inventarisation,
				string.Format(UIResources.DraftProductsUnavailable,
					string.Join(", ", unavailableProducts.Select(x => "[" + x.Name + "]"))),
				yes =>
				{
					// Recorded before branching, so it holds for both answers.
					confirmedUnavailableProductIds.UnionWith(productIds);
					if (yes)
					{
						deps.Log.Value.Info(
							$"User chose to inventarise the list with {productIds.Count} unavailable product(s) without an additional confirmation.");
						// Skips the usual inventarisation confirmation: answering this question
						// stands in for it.
						ProceedInventarisation();
					}
					else
					{
						deps.Log.Value.Info(
							$"User cancelled the inventarisation because of {productIds.Count} unavailable product(s). The list is kept unchanged; the next inventarisation shows the usual confirmation.");
						ResetScanned();
					}
				},
				UIResources.Approve,
				UIResources.Cancel);
		}

		/// <summary>
		/// Returns true when any of the given products is disabled entirely for the current config,
		/// after showing a warning with their names; the caller is expected to do nothing more with
		/// the scan. Each entry carries the id as Item1 and the name as Item2.
		/// </summary>
		internal bool IsShownNomenclatureDisabled(IEnumerable<Guid> productIds)
		{
			var disabledProducts = deps.OpenForBottlingDbOperations.Value.GetProductsDisabledEntirely(deps.ConfigService.Value.GetConfig(), productIds);
			if (!disabledProducts.Any())
			{
				return false;
			}

			deps.Log.Value.Warn(
				"Scanned product(s) " + string.Join(", ", disabledProducts.Select(x => $"'{x.Item2}' ({x.Item1})")) + " disabled in plugin nomenclature. Nothing is done.");
			PopupContent = new OkMessageViewModel(UIResources.Warning,
				string.Format(UIResources.ScannedProductNomenclatureDisabled,
					string.Join(", ", disabledProducts.Select(x => "[" + x.Item2 + "]"))),
				() =>
				{
					// Closing the warning drops both scanned values and the popup before resetting
					// scanning.
					scannedExciseStamp = null;
					scannedEan = null;
					PopupContent = null;
					ResetScanned();
				},
				false);
			return true;
		}

		/// <summary>
		/// Проверка наличия связи с главным терминалом перед открытием инвентаризации.
		/// </summary>
		/// <returns>
		/// true, если инвентаризацию можно продолжить; false при недоступном главном терминале – показано
		/// сообщение, после которого окно закрывается.
		/// </returns>
		private bool CheckMainTerminalAvailableOnOpen()
		{
			// Reading the draft lock serves as the connectivity probe; the returned lock is not
			// used.
			try
			{
				deps.InventarisationDraftDbOperations.Value.GetInventarisationDraftLock();
				deps.Log.Value.Info("Connection to the main terminal is checked before opening the inventarisation: the main terminal is available.");
				// Cached only when the probe succeeds; GetMainTerminalName returns any non-empty
				// cached value without asking again.
				mainTerminalName = GetMainTerminalName();
				return true;
			}
			catch (Exception e) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
			{
				deps.Log.Value.Warn("Connection to the main terminal is checked before opening the inventarisation: the main terminal is unavailable. " + e.Message);
				ShowMainTerminalUnavailableOnOpen();
				return false;
			}
			catch (Exception e)
			{
				// Errors other than a lost connection still return true: opening goes on and the
				// lock acquisition handles them.
				deps.Log.Value.Error("Failed to check the connection to the main terminal before opening the inventarisation. Continuing: the lock acquisition handles the error.", e);
				return true;
			}
		}

		private void ShowMainTerminalUnavailableOnOpen()
		{
			// Set so that GetMainTerminalName uses the terminal's own Name and a later lost signal
			// returns early instead of showing the waiting popup over this message.
			isMainTerminalUnavailable = true;
			PopupContent = null;
			PopupContent = new OkMessageViewModel(
				UIResources.Inventarisation,
				string.Format(UIResources.InventarisationMainTerminalUnavailableOnOpen, GetMainTerminalName()),
				() =>
				{
					deps.Log.Value.Info("User closed the 'no connection to the main terminal' message. Closing the inventarisation window.");
					DisposeAndClose();
				},
				false);
		}

		/// <summary>
		/// Передает изменение состояния связи с главным терминалом в UI-поток.
		/// </summary>
		private void OnMainTerminalConnectionChanged(bool isAvailable)
		{
			// The field is read once, so the null check and Invoke use the same dispatcher.
			var dispatcher = uiDispatcher;
			// Off the UI thread, Dispatcher.Invoke runs the change synchronously on that thread
			// and blocks the caller until it is done.
			if (dispatcher == null || dispatcher.CheckAccess())
			{
				ApplyMainTerminalConnectionState(isAvailable);
			}
			else
			{
				dispatcher.Invoke(() => ApplyMainTerminalConnectionState(isAvailable));
			}
		}

		private void ApplyMainTerminalConnectionState(bool isAvailable)
		{
			if (isAvailable)
			{
				HandleMainTerminalConnectionRestored();
			}
			else
			{
				// A loss found by lock renewal keeps the open popup for restoring; the lock
				// watcher is not told again and this method does not write the loss warning.
				HandleMainTerminalConnectionLost("renewing the inventarisation draft lock", isCurrentPopupActive: true, isDetectedByLockRenewal: true);
			}
		}

		/// <summary>
		/// Переводит окно в состояние ожидания восстановления связи с главным терминалом.
		/// </summary>
		internal void HandleMainTerminalConnectionLost(string failedOperation, bool isCurrentPopupActive = false, bool isDetectedByLockRenewal = false)
		{
			// The guards run in order: closed window, waiting popup already shown, lock lost. Each
			// returns without changing state.
			if (isDisposed)
			{
				deps.Log.Value.Info("The connection lost signal is ignored: the inventarisation window is already closed.");
				return;
			}
			if (isMainTerminalUnavailable)
			{
				deps.Log.Value.Info($"No connection to the main terminal while {failedOperation}: the waiting popup is already shown.");
				return;
			}
			// После потери блокировки черновика окно закрывается показом сообщения – ожидание связи не показывается.
			if (isLockLost && !isReloadConfirmationPending)
			{
				deps.Log.Value.Info($"No connection to the main terminal while {failedOperation}: the lock lost message is shown, the window will be closed. The waiting popup is not shown.");
				return;
			}

			isMainTerminalUnavailable = true;
			// Only an active popup is remembered; otherwise restoring the connection resets
			// scanning instead.
			popupBeforeMainTerminalConnectionLost = isCurrentPopupActive ? PopupContent : null;
			if (!isDetectedByLockRenewal)
			{
				// The watcher is told only when the loss was found by another operation, since a
				// renewal-detected loss already comes from the lock renewal.
				ReportMainTerminalUnavailableToLockWatcher();
			}
			// E.g. a loss found by lock renewal leaves this false, so neither the warning below
			// nor the restore message is logged for this loss.
			isMainTerminalConnectionLossLogged = !isDetectedByLockRenewal;
			if (isMainTerminalConnectionLossLogged)
			{
				deps.Log.Value.Warn("Connection to the main terminal '" + GetMainTerminalName() + "' is lost while " + failedOperation +
					". Showing the waiting popup; draft writes are suspended until the connection is restored. Popup on the screen before: '" +
					(PopupContent?.GetType().Name ?? "none") + "' (" + (isCurrentPopupActive
						? "it is returned after the connection is restored" : "its action is already done, it is not returned") + ").");
			}
			// This replaces the previous popup; its type was read for the log above before that.
			ShowMainTerminalConnectionLostPopup();
		}

		private void ReportMainTerminalUnavailableToLockWatcher()
		{
			try
			{
				// Any failure is logged and swallowed so the waiting popup is still shown.
				deps.InventarisationDraftLockWatcher.Value.ReportMainTerminalUnavailable();
			}
			catch (Exception e)
			{
				deps.Log.Value.Error("Failed to report the lost connection to the main terminal to the lock watcher.", e);
			}
		}

		private void ShowMainTerminalConnectionLostPopup()
		{
			PopupContent = null;
			// The waiting popup offers only the finish button, which leads to the confirmation
			// question below.
			PopupContent = new MainTerminalConnectionLostViewModel(
				UIResources.InventarisationMainTerminalConnectionLostTitle,
				string.Format(UIResources.InventarisationMainTerminalConnectionLost, GetMainTerminalName()),
				UIResources.InventarisationFinish,
				AskFinishInventarisationWithoutMainTerminal);
		}

		/// <summary>
		/// Спрашивает подтверждение завершения инвентаризации без связи с главным терминалом;
		/// незавершенные списания перечисляются в вопросе.
		/// </summary>
		private void AskFinishInventarisationWithoutMainTerminal()
		{
			PluginButtonPressLogger.LogPressedButton(UIResources.InventarisationFinish);
			deps.Log.Value.Info("User pressed 'finish the inventarisation' in the 'no connection to the main terminal' popup. Asking for confirmation.");
			var unconfirmedWriteOffProductNames = unconfirmedWriteOffs.GetProductNames();
			var hasUnconfirmedWriteOffs = unconfirmedWriteOffProductNames.Any();
			// Names of unconfirmed write-offs, if any, are included so the user sees which ones
			// stay open.
			var question = hasUnconfirmedWriteOffs
				? string.Format(UIResources.InventarisationFinishWithoutMainTerminalWithUnconfirmedWriteOffQuestion,
					GetMainTerminalName(), FormatProductNames(unconfirmedWriteOffProductNames))
				: string.Format(UIResources.InventarisationFinishWithoutMainTerminalQuestion, GetMainTerminalName());
			PopupContent = new YesNoMessageViewModel(
				UIResources.InventarisationMainTerminalConnectionLostTitle,
				question,
				yes =>
				{
					deps.Log.Value.Info("User " + (yes ? "confirmed" : "declined") + " finishing the inventarisation without connection to the main terminal.");
					// If the connection came back while the question was open, the answer changes
					// nothing.
					if (!isMainTerminalUnavailable)
					{
						deps.Log.Value.Info("The confirmation answer is ignored: the connection to the main terminal is already restored.");
						return;
					}
					if (yes)
					{
						FinishInventarisationWithoutMainTerminal();
					}
					else
					{
						// Declining returns to the waiting popup.
						ShowMainTerminalConnectionLostPopup();
					}
				});
		}

		/// <summary>
		/// Инвентаризация завершается без записи черновика: он остается в состоянии, сохраненном перед
		/// потерей связи, экранные изменения теряются. Блокировка черновика не снимается.
		/// </summary>
		private void FinishInventarisationWithoutMainTerminal()
		{
			deps.Log.Value.Warn(
				$"Inventarisation is finished without connection to the main terminal '{GetMainTerminalName()}'. " +
				$"The draft keeps the state saved before the connection was lost; the screen state is discarded (unsaved changes: {hasDraftChangesNotSavedWithoutMainTerminal}). " +
				"The inventarisation draft lock is not released. Unconfirmed write-offs checked on the next opening on this terminal: " + string.Join(", ", unconfirmedWriteOffs.GetProductNames()) + ".");
			// Closes without SaveDraft and without releasing the lock.
			DisposeAndClose();
		}

		/// <summary>
		/// Покидает состояние ожидания восстановления связи с главным терминалом: попап ожидания закрывается,
		/// незавершенные списания проверяются заново.
		/// </summary>
		internal void HandleMainTerminalConnectionRestored()
		{
			// Makes repeated restore signals harmless: only the first one after a loss does
			// anything.
			if (isDisposed || !isMainTerminalUnavailable)
			{
				return;
			}

			isMainTerminalUnavailable = false;
			// Taken and cleared first, so a new loss during the write-off check below remembers
			// the popup restored here.
			var popupToRestore = popupBeforeMainTerminalConnectionLost;
			popupBeforeMainTerminalConnectionLost = null;
			if (isMainTerminalConnectionLossLogged)
			{
				deps.Log.Value.Info("Connection to the main terminal '" + GetMainTerminalName() + "' is restored. Closing the waiting popup and returning to '" +
					(popupToRestore?.GetType().Name ?? "the main screen") + "'.");
			}
			isMainTerminalConnectionLossLogged = false;
			PopupContent = null;
			if (popupToRestore != null)
			{
				PopupContent = popupToRestore;
			}
			else
			{
				// With no popup to return to, scanning starts anew.
				ResetScanned();
			}

			// On NoConnection the waiting state is entered again with the restored popup
			// remembered; hasDraftChangesNotSavedWithoutMainTerminal stays set, so the draft is
			// saved on the next restore.
			if (ResolveUnconfirmedWriteOffs(false) == DraftWriteResult.NoConnection)
			{
				HandleMainTerminalConnectionLost("checking unconfirmed write-offs", isCurrentPopupActive: true);
				return;
			}
			// Экран не сохранялся в черновик во время потери связи – состояние сохраняется в черновик сейчас.
			if (hasDraftChangesNotSavedWithoutMainTerminal)
			{
				// Cleared before SaveDraft, so the save is attempted once per restore.
				hasDraftChangesNotSavedWithoutMainTerminal = false;
				deps.Log.Value.Info("Saving the screen state into the draft: changes made without connection to the main terminal were not saved.");
				SaveDraft();
			}
			// Runs last, after the popup is restored and the draft is saved.
			ShowUnconfirmedWriteOffResultIfAny();
		}

		/// <summary>
		/// Пока нет связи с главным терминалом, показанный попап откладывается до восстановления связи,
		/// а на экран возвращается попап ожидания.
		/// </summary>
		private void KeepMainTerminalConnectionLostPopupOnTop(string postponedPopupDescription)
		{
			// Runs after another popup has been shown during the waiting state: that popup is
			// stored for restoring and the waiting popup is shown again. Any popup stored earlier
			// is overwritten.
			if (!isMainTerminalUnavailable || PopupContent is MainTerminalConnectionLostViewModel)
			{
				return;
			}

			popupBeforeMainTerminalConnectionLost = PopupContent;
			deps.Log.Value.Warn($"Showing {postponedPopupDescription} is postponed: no connection to the main terminal. It is shown after the connection is restored.");
			ShowMainTerminalConnectionLostPopup();
		}

		/// <summary>
		/// Order: cached name; then the main terminal from the host terminals group, resolved
		/// through GetTerminalName while the connection is up or by its Name while it is down; then
		/// the default resource for a missing terminal, an empty Name or any exception.
		/// </summary>
		private string GetMainTerminalName()
		{
			if (!string.IsNullOrEmpty(mainTerminalName))
			{
				return mainTerminalName;
			}
			try
			{
				ITerminal mainTerminal = deps.PluginOperations.Value.GetHostTerminalsGroup()?.MainTerminal;
				if (mainTerminal != null)
				{
					if (!isMainTerminalUnavailable)
					{
						return GetTerminalName(mainTerminal.Id);
					}
					return string.IsNullOrEmpty(mainTerminal.Name)
						? UIResources.InventarisationMainTerminalDefaultName
						: mainTerminal.Name;
				}
			}
			catch (Exception e)
			{
				deps.Log.Value.Error("Failed to resolve the main terminal.", e);
			}
			return UIResources.InventarisationMainTerminalDefaultName;
		}

		#region Init

		/// <inheritdoc />
		public override string Title
		{
			get { return title; }
			set
			{
				// An equal value raises no PropertyChanged.
				if (title == value)
					return;

				title = value;
				RaisePropertyChanged(nameof(Title));
			}
		}

		public int BottleVolumesSum
		{
			get { return bottleVolumesSum; }
			set
			{
				// Same change check as Title: PropertyChanged is raised only for a new sum.
				if (bottleVolumesSum == value)
					return;

				bottleVolumesSum = value;
				RaisePropertyChanged(nameof(BottleVolumesSum));
			}
		}


		public string OperationMessage
		{
			get { return operationMessage; }
			set
			{
				// Strings are compared by value, so setting the same text again raises no
				// PropertyChanged.
				if (operationMessage == value)
					return;

				operationMessage = value;
				RaisePropertyChanged(nameof(OperationMessage));
			}
		}

		#endregion
	}
}
