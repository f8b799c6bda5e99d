/*
 * Runs the inventarisation window's setup, commands and scan handling. The constructor builds
 * helper objects from the dependencies, checks the main terminal and the plugin configuration, and
 * creates every command wrapped by Guarded, so that an exception is logged and passed to
 * HandleError. Only when both checks pass does it resolve unconfirmed write-offs, take the draft
 * lock and subscribe to scan notifications. A scanned code goes from Scanned to ProcessCode, which
 * either looks up a product by EAN or validates an excise stamp and sends it through
 * ProceedExciseStamp to ProcessExciseStamp. Scans are acted on only on the main screen, with no
 * popup, no bottle volumes and no product list shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    public sealed partial class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
    {
        #region IInventarisationViewModel

        private readonly HashSet<Guid> confirmedUnavailableProductIds = new HashSet<Guid>();

        public IInventariseProduct SelectedProduct
        {
            get
            {
                return selectedProduct;
            }
            set
            {
                // The reference check skips PropertyChanged when the same instance is assigned
                // again, so bindings are not refreshed for nothing.
                if (ReferenceEquals(selectedProduct, value))
                {
                    return;
                }

                selectedProduct = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Toggled by the ScanningIndicator through the getter and setter delegates passed to it in
        /// the constructor.
        /// </summary>
        public bool IsScanningCode
        {
            get
            {
                return isScanningCode;
            }
            set
            {
                if (isScanningCode != value)
                {
                    isScanningCode = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        private string title = UIResources.Inventarisation;

        /// <summary>
        /// Защищает команду от необработанного исключения: ошибка логируется и показывается пользователю.
        /// </summary>
        private System.Action Guarded(string commandName, System.Action action)
        {
            // The wrapper only runs the action when the command invokes it, and it does not
            // rethrow, so an exception never reaches the command infrastructure.
            return () =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    deps.Log.Value.Error("Unhandled error in the inventarisation command '" + commandName + "'.", ex);
                    // HandleError chooses between the connection-lost flow and an error popup, so
                    // a failing command keeps the window open.
                    HandleError(ex);
                }
            };
        }

        /// <summary>
        /// Защищает обработку параметра команды от необработанного исключения.
        /// </summary>
        private System.Action<object> Guarded(string commandName, System.Action<object> action)
        {
            // A new parameterless wrapper is built for each invocation around the captured
            // parameter, so both overloads share one logging and error path.
            return param =>
                Guarded(commandName, () => action(param))();
        }

        public ICommand ChooseProductCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand ChangeProductVolumeCommand { get; }
        public ICommand ApproveCommand { get; }
        public ICommand DoInventarisationCommand { get; }

        public ObservableCollection<IInventariseBottleVolume> BottleVolumes
        {
            get
            {
                return bottleVolumes;
            }

            set
            {
                if (!ReferenceEquals(bottleVolumes, value))
                {
                    bottleVolumes = value;
                    RaisePropertyChanged();
                }
            }
        }

        public ObservableCollection<IInventariseProduct> InventariseProducts
        {
            get
            {
                return inventariseProducts;
            }

            set
            {
                if (!ReferenceEquals(inventariseProducts, value))
                {
                    inventariseProducts = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsShowInventariseProducts
        {
            get
            {
                return isShowInventariseProducts;
            }

            set
            {
                if (Equals(isShowInventariseProducts, value))
                {
                    return;
                }

                isShowInventariseProducts = value;
                // UpdateTitle runs after the field is stored, because it reads
                // isShowInventariseProducts.
                UpdateTitle();
                RaisePropertyChanged();
            }
        }

        public bool IsEditProductBottles
        {
            get
            {
                return isEditProductBottles;
            }

            set
            {
                if (Equals(isEditProductBottles, value))
                {
                    return;
                }

                isEditProductBottles = value;
                RaisePropertyChanged();
            }
        }

        public bool IsAddProduct
        {
            get
            {
                return isAddProduct;
            }

            set
            {
                if (isAddProduct != value)
                {
                    isAddProduct = value;
                    RaisePropertyChanged();
                }
            }
        }

        public ICommand AddProductCommand { get; }
        public ICommand EditProductCommand { get; }
        public ICommand DeleteProductCommand { get; }
        public ICommand CancelAddProductCommand { get; }
        public ICommand ChangeBottlesCommand { get; }

        /// <summary>
        /// Uses the default dependency set; the other constructor takes the dependencies from
        /// outside.
        /// </summary>
        public InventarisationViewModel()
            : this(new InventarisationViewModelDependencies())
        {
        }

        private ObservableCollection<IInventariseProduct> inventariseProducts = new ObservableCollection<IInventariseProduct>();

        /// <summary>
        /// Read from the type's static Shared member rather than created for each view model.
        /// </summary>
        private readonly UnconfirmedWriteOffRegistry unconfirmedWriteOffs = UnconfirmedWriteOffRegistry.Shared;

        public InventarisationViewModel(IInventarisationViewModelDependencies deps)
        {
            this.deps = deps;
            // The helpers receive delegates that read deps when they are called, not values
            // resolved now.
            userActivity = new UserInputActivityTracker(() => deps.Log.Value);
            // The indicator reads and writes IsScanningCode through this view model and can check
            // the disposal flag.
            scanningIndicator = new ScanningIndicator(
                () => IsScanningCode,
                value => IsScanningCode = value,
                () => isDisposed,
                () => deps.Log.Value);
            draftStorage = new InventarisationDraftStorage(
                () => deps.InventarisationDraftDbOperations.Value,
                () => deps.Log.Value);
            productAvailability = new InventarisationProductAvailability(
                () => deps.StrongAlcoholDataOperations.Value,
                () => deps.CommonDbOperations.Value,
                () => deps.Log.Value);
            PluginButtonPressLogger.LogPressedButton(UIResources.Inventarisation);

            // Проверяем доступность главного терминала: при потере связи UI остаётся рабочим (Warn, без Logger.Error).
            bool configurationOk = CheckMainTerminalAvailableOnOpen();
            bool isConfigurationError = false;
            if (configurationOk)
            {
                try
                {
                    // Only the configurationErrors out value is used here; the method's return
                    // value is discarded.
                    deps.StrongAlcoholDataOperations.Value.GetOpenForBottlingData(out var configurationErrors);
                    // There are three outcomes: only the strong alcohol nomenclature is missing,
                    // which means a warning and a flag; other errors, which mean a popup and no
                    // draft; or no errors.
                    if (InventarisationProductAvailability.IsOnlyStrongAlcoholProductsNotConfigured(configurationErrors))
                    {
                        // Настройка алкогольных товаров из справочника УКМ отсутствует: окно всё равно открывается,
                        // чтобы пользователь мог разрешить позиции черновика (они предлагаются как недоступные);
                        // ошибка показывается только если черновик пуст и делать на экране нечего.
                        isStrongAlcoholNomenclatureEmpty = true;
                        deps.Log.Value.Warn("No strong alcohol products are available for the inventarisation in the plugin nomenclature. The window is opened to resolve the draft products: they are offered as unavailable; with an empty draft the configuration error is shown.");
                    }
                    else if (configurationErrors != null && configurationErrors.Any())
                    {
                        deps.Log.Value.Warn("Configuration has errors: " + string.Join(", ", configurationErrors));
                        // Pressing OK on this popup runs DisposeAndClose, so the configuration
                        // error closes the window.
                        PopupContent = new OkMessageViewModel(UIResources.Error, string.Join(Environment.NewLine, configurationErrors), DisposeAndClose, false);
                        isConfigurationError = true;
                    }
                }
                catch (Exception ex) when (Core.Helpers.MainTerminalConnectionHelper.IsMainTerminalUnavailable(ex))
                {
                    // Потеря связи при проверке конфигурации: без Logger.Error, с показом предупреждения.
                    deps.Log.Value.Warn("Connection to the main terminal is lost while checking the configuration before opening the inventarisation. " + ex.Message);
                    ShowMainTerminalUnavailableOnOpen();
                    // The catch filter handles only main-terminal-unavailable exceptions; any
                    // other exception from the check leaves the constructor. Clearing the flag
                    // here makes the constructor return before the draft is touched.
                    configurationOk = false;
                }
            }

            // The commands are created before the early returns below, so the bindings exist even
            // in a window that failed its checks.
            ChooseProductCommand = new Command(Guarded(nameof(ChooseProductCommand), () =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.ChooseProduct);
                ChooseProduct(Guid.Empty);
            }));

            ClearCommand = new Command(Guarded(nameof(ClearCommand), Clear));

            CloseCommand = new Command(Guarded(nameof(CloseCommand), Close));

            ApproveCommand = new Command(Guarded(nameof(ApproveCommand), Approve));

            DoInventarisationCommand = new Command(Guarded(nameof(DoInventarisationCommand), DoInventarisation));

            // A parameter that is not an IInventariseBottleVolume makes the cast throw; Guarded
            // logs and reports it. A null passes the cast as null.
            ChangeProductVolumeCommand = new Command<object>(Guarded(nameof(ChangeProductVolumeCommand), parameter => ChangeProductVolume((IInventariseBottleVolume)parameter)));

            AddProductCommand = new Command(Guarded(nameof(AddProductCommand), () =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.AddProduct);

                // Emptying BottleVolumes and hiding the product list makes IsContinueProcessing
                // accept scans on the add screen.
                BottleVolumes.Clear();
                ReSumBottlesCount(false);
                OperationMessage = null;
                IsShowInventariseProducts = false;
                IsAddProduct = true;
                // SubscribeToScan disposes the previous subscription first, so calling it again
                // does not duplicate the handlers.
                SubscribeToScan();
            }));

            EditProductCommand = new Command<object>(Guarded(nameof(EditProductCommand), parameter =>
            {
                var param = parameter as IInventariseProduct;

                // A parameter that is null or of another type is ignored without a message.
                if (param == null)
                {
                    return;
                }

                deps.Log.Value.Info(string.Format("Selected product id: {0}, name: {1}, volume: {2}",
                    param.Id,
                    param.Name,
                    param.TotalVolume));

                IsShowInventariseProducts = false;
                IsEditProductBottles = true;
                // Each bottle volume is copied into a new object, so changes to these items do not
                // alter the instances held in param.BottleVolumes. A non-empty list also blocks
                // scans through IsContinueProcessing.
                BottleVolumes = new ObservableCollection<IInventariseBottleVolume>(param.BottleVolumes.Select(x => new InventariseBottleVolume
                {
                    ProductId = x.ProductId,
                    BottleName = x.BottleName,
                    Volume = x.Volume
                }));
                SelectedProduct = param;
                RebuildBottles();
                ReSumBottlesCount(false);
            }));

            ChangeBottlesCommand = new Command(Guarded(nameof(ChangeBottlesCommand), () => ChangeBottles()));

            DeleteProductCommand = new Command(Guarded(nameof(DeleteProductCommand), DeleteProduct));

            CancelAddProductCommand = new Command(Guarded(nameof(CancelAddProductCommand), CancelAddProduct));

            BottleVolumes = new ObservableCollection<IInventariseBottleVolume>();
            // The handler is attached to the collection instance present now; a collection
            // assigned later through the setter is not subscribed here.
            InventariseProducts.CollectionChanged += (_, _) => UpdateTitle();

            // On either early return the window stays open, with no draft lock, no loaded draft
            // and no scan subscription.
            if (!configurationOk)
            {
                deps.Log.Value.Warn("Inventarisation is not opened: no connection to the main terminal. The draft lock is not acquired, the draft is not loaded.");
                return;
            }

            if (isConfigurationError)
            {
                deps.Log.Value.Warn("Inventarisation is not opened: the plugin configuration has errors. The draft lock is not acquired, the draft is not loaded.");
                return;
            }

            // This point is reached only when both checks passed. Unconfirmed write-offs are
            // marked and resolved before the draft lock is taken and before scanning is
            // subscribed.
            MarkUnconfirmedWriteOffsNotOwnedOnOpen();
            ResolveUnconfirmedWriteOffs(true);

            InitializeInventarisationLock();

            SubscribeToScan();

            // Called after the subscription is in place, as the last step of construction.
            ShowUnconfirmedWriteOffResultIfAny();
        }

        private void UpdateTitle()
        {
            // With two products and the list shown the title is ProductsForInventarisation. With
            // an empty list, or with the list hidden, it is Inventarisation.
            Title = InventariseProducts.Any() && isShowInventariseProducts
                ? UIResources.ProductsForInventarisation
                : UIResources.Inventarisation;
        }

        private void SubscribeToScan()
        {
            // On the first call subscriptions is null and nothing is disposed; after that the old
            // handlers are dropped before new ones are added.
            subscriptions?.Dispose();

            // Подключается уже после проверки настроек и захвата/загрузки черновика: иначе подписка перехватывала бы
            // глобальные уведомления о сканировании, а само сканирование могло бы стартовать до загрузки данных окна.
            var compositeDisposable = new CompositeDisposable();
            compositeDisposable.Add(deps.PluginNotifications.Value.CardScanning
                .Subscribe(_ =>
                {
                    deps.Log.Value.Info("Received notification from Front, scanning started!");

                    // Индикатор сканирования показывается только на основном экране без попапа.
                    if (PopupContent == null && IsContinueProcessing())
                    {
                        scanningIndicator.Show();
                    }
                }));
            compositeDisposable.Add(deps.PluginNotifications.Value.CardScanned
                .Subscribe(e => Scanned(e)));
            compositeDisposable.Add(deps.PluginNotifications.Value.CardScanningFailed
                .Subscribe(_ =>
                {
                    // The indicator is hidden on failure whatever screen is shown.
                    scanningIndicator.Hide();
                    deps.Log.Value.Warn("Received notification from Front, scanning failed!");
                }));
            subscriptions = compositeDisposable;
        }

        private bool Scanned(CardScannedEventArgs eventArgs)
        {
            // User activity is recorded even when the code is ignored afterwards.
            RegisterUserActivity();
            // Индикатор опускается до разбора кода и открытия следующего экрана
            scanningIndicator.Hide();

            // Сканирование действует только на основном экране: внутри попапа или на вложенных экранах код игнорируется
            if (PopupContent != null || !IsContinueProcessing())
            {
                deps.Log.Value.Info("Scanned code is ignored on the current screen (popup: '" + (PopupContent?.GetType().Name ?? "none") + "').");
                return false;
            }

            deps.Log.Value.Info("Received notification from Front, scanned data: '" + eventArgs.Data + "'");

            try
            {
                // Newlines, then carriage returns, then whitespace are trimmed: "123\r\n" becomes
                // "123\r" after the first Trim and "123" after the second. A null Data stays null,
                // and ProcessCode logs it and returns.
                ProcessCode(eventArgs.Data?.Trim('\n').Trim('\r').Trim());
            }
            catch (Exception ex)
            {
                // Errors from processing are logged and reported through HandleError; nothing is
                // thrown back to the notification source.
                deps.Log.Value.Error("Unhandled error while processing the scanned code.", ex);
                HandleError(ex);
            }

            // False is returned on every path, including after successful processing.
            return false;
        }

        internal void ProcessCode(string scannedCode)
        {
            if (scannedCode == null)
            {
                deps.Log.Value.Info("Received null in scanned code");
                return;
            }

            deps.Log.Value.Info("Scanned: " + scannedCode);

            // The EAN test comes first, so a string that passes it never reaches excise stamp
            // validation.
            if (deps.BarcodeHelper.Value.IsEanValid(scannedCode))
            {
                // Stored in a field before the call, because GetProductIdByEan takes no arguments.
                scannedEan = scannedCode;
                deps.Log.Value.Info("Scanned ean: " + scannedCode);
                var productId = GetProductIdByEan();

                // Guid.Empty means no product matched the EAN, so the user is asked to scan an
                // excise stamp instead.
                if (productId == Guid.Empty)
                {
                    deps.Log.Value.Info("Scanned string is ean");
                    EnterExciseStamp();
                }
                else
                {
                    // The found id is passed both as the only candidate and as the preselected
                    // product.
                    ShowNomenclatureDisabledOrChooseProduct(new[] { productId }, productId);
                }

                return;
            }

            // For an invalid stamp, IsValidExciseStamp shows its own error popup; a string of
            // spaces only is dropped silently.
            if (IsValidExciseStamp(scannedCode))
            {
                deps.Log.Value.Info("Scanned string is excise stamp");
                ProceedExciseStamp(scannedCode);
            }
        }

        internal bool IsContinueProcessing()
        {
            // For example, while bottles are edited (BottleVolumes has items) or while the product
            // list is shown, scans are skipped and a log line is written each time.
            if (BottleVolumes.Any() || IsShowInventariseProducts)
            {
                deps.Log.Value.Info("Skipped processing of scanned code on current state!");
                return false;
            }

            return true;
        }

        internal void ProceedExciseStamp(string exciseStamp)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                if (config.IsCheckExciseStampActivityInFront)
                {
                    // The result of this check is not used here. Only an exception from it,
                    // handled below, stops the stamp from being processed.
                    deps.PluginOperations.Value.ExistsEgaisMarkInfo(new List<string> { exciseStamp }, config.FsrarId);
                }

                ProcessScannedExciseStamp(exciseStamp);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        internal void HandleError(Exception e)
        {
            // A lost connection to the main terminal goes to the connection-lost flow without an
            // error popup or an Error log entry.
            if (MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
            {
                deps.Log.Value.Warn("Error while InventariseLeftovers button: no connection to the main terminal. " + e.Message);
                HandleMainTerminalConnectionLost("calling the main terminal from the inventarisation window", false, false);
                return;
            }

            deps.Log.Value.Error("Error while InventariseLeftovers button: " + e.Message);

            PopupContent = new OkMessageViewModel(UIResources.Error,
                GetErrorMessage(e),
                () =>
                {
                    // On OK, if the previous content is the main screen, the scan state is reset
                    // and the popup closed; otherwise the window returns to the previous content.
                    if (IsPreviousMainContent())
                    {
                        ResetScanned();
                        PopupContent = null;
                        return;
                    }

                    GoToPreviousContent();
                },
                false);
        }

        internal string GetErrorMessage(Exception e)
        {
            // The generic message stays unless the exception is an EgaisDataException that
            // supplies a non-null user message.
            var errorMessage = UIResources.ErrorInExecutingStrongAlcoholOperation;

            if (e is Brarovo.Front.Api.Exceptions.EgaisDataException egaisDataException)
            {
                var userMessage = egaisDataException.GetFrontMarkCheckUserMessage();

                if (userMessage != null)
                {
                    errorMessage = userMessage;
                }
            }

            deps.Log.Value.Error(errorMessage);
            return errorMessage;
        }

        internal void ProcessScannedExciseStamp(string exciseStamp)
        {
            deps.Log.Value.Info("Scanned exciseStamp: " + exciseStamp);
            scannedExciseStamp = exciseStamp;
            ProcessExciseStamp();
        }

        internal bool IsValidExciseStamp(string exciseStamp)
        {
            // Only spaces are trimmed, so a string made only of tabs is not treated as empty here.
            if (exciseStamp.Trim(' ') == string.Empty)
            {
                return false;
            }

            if (deps.BarcodeHelper.Value.IsExciseStampValid(exciseStamp))
            {
                return true;
            }

            deps.Log.Value.Info(
                string.Format("Excise stamp: {0} with length: {1} not valid!", exciseStamp, exciseStamp.Length));

            // Showing the popup here is a side effect of validation, so callers that get false
            // must not show another message.
            PopupContent = new OkMessageViewModel(UIResources.Error,
                UIResources.ExciseStampIsInvalid,
                GoToPreviousContent, false);

            return false;
        }

        private void EnterExciseStamp()
        {
            // The global scan subscription is dropped while the stamp-entry screen is open, so
            // scans go only to the ScanViewModel callback.
            subscriptions?.Dispose();

            var scanViewModel = new ScanViewModel(
                UIResources.ProductByEanNotFound,
                UIResources.ScanExciseStampToFindProduct,
                exciseStamp =>
                {
                    // A null stamp means cancel: the popup closes and both the stored EAN and the
                    // scan state are cleared.
                    if (exciseStamp == null)
                    {
                        PopupContent = null;
                        scannedEan = null;
                        ResetScanned();
                        return true;
                    }

                    // A blank stamp switches to choosing the product by hand.
                    if (exciseStamp.Trim(' ') == string.Empty)
                    {
                        deps.Log.Value.Info("Selected to choose product manually!");
                        ChooseProduct(Guid.Empty);
                        return true;
                    }

                    deps.Log.Value.Info("Scanned: " + exciseStamp);

                    if (!IsValidExciseStamp(exciseStamp))
                    {
                        // IsValidExciseStamp has already replaced the popup with its error
                        // message, so false is returned without further handling.
                        return false;
                    }

                    try
                    {
                        deps.Log.Value.Info("Processing excise stamp...");
                        ProceedExciseStamp(exciseStamp);
                    }
                    catch (Exception e)
                    {
                        HandleError(e);
                    }

                    return true;
                },
                deps.ScanViewModelDependencies.Value, true, UIResources.ChooseProduct);

            PopupContent = scanViewModel;
        }
    }
}
