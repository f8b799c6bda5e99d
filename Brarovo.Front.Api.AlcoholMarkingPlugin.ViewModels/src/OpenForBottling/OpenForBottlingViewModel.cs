/*
 * Drives the open-for-bottling window, from scanner events to saved records. While the window is
 * loaded, scanner notifications feed ProcessCode. ProcessCode either remembers an EAN or runs a
 * stamp through CheckExciseStamp and then EditProduct's popup, and an approved product goes to
 * AddExciseStamp, which groups stamps into rows by product, volume and remembered EAN. Save walks
 * the rows, writing each to the database, removing it from the list and queueing its stamps'
 * status, then shows a summary whose OK closes the window. PopupContent also acts as a modal lock:
 * while any popup is shown, scanned codes are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Exceptions;
using OpenForBottlingRow = Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling.Data.OpenForBottling;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling
{
    /// <summary>
    /// Window for opening strong-alcohol bottles for bottling. A scanned excise stamp is checked as
    /// in the host-popup flow (valid, not scanned or opened before, active in the POS and the UTM
    /// when those checks are on); its product and bottle volume, proposed from EGAIS (or an EAN
    /// scanned before it), are confirmed in the product editor, and it joins the row of that
    /// product and volume. Save writes an open-bottle record per row and queues the stamps' Opened
    /// status. isCocktail is the kind of volume being opened (null: any), orderId the order the
    /// window is opened from (Guid.Empty: none).
    /// </summary>
    public sealed class OpenForBottlingViewModel : WindowViewModelBase<IOpenForBottlingViewModel>, IOpenForBottlingViewModel
    {
        /// <summary>
        /// Given to the opened-before lookup for each scanned stamp.
        /// </summary>
        private readonly bool? isCocktail;
        /// <summary>
        /// Only the order with this id contributes to a new row's in-order volumes.
        /// </summary>
        private readonly Guid orderId;
        private readonly IOpenForBottlingViewModelDependencies deps;
        /// <summary>
        /// Created in OnWindowLoaded and disposed in Close; null until the window loads.
        /// </summary>
        private CompositeDisposable subscriptions;
        private string operationMessage = UIResources.ScanExciseStampOrEan;
        private bool isScanningCode;
        /// <summary>
        /// The last valid EAN scanned. It steers the product proposal and is part of a row's key,
        /// and only ClearCommand resets it, so it keeps applying to every later stamp.
        /// </summary>
        private string scannedEan;

        /// <summary>
        /// Any kind of volume, no order, and default dependencies.
        /// </summary>
        public OpenForBottlingViewModel() : this(null, Guid.Empty)
        {
        }

        public OpenForBottlingViewModel(bool? isCocktail, Guid orderId) : this(isCocktail, orderId, new OpenForBottlingViewModelDependencies())
        {
        }

        public OpenForBottlingViewModel(bool? isCocktail, Guid orderId, IOpenForBottlingViewModelDependencies deps)
        {
            this.isCocktail = isCocktail;
            this.orderId = orderId;
            this.deps = deps;
            // Keeps the Save button's enabled state in step with every add, remove and clear of
            // rows.
            OpenForBottlings.CollectionChanged += (_, _) => RaisePropertyChanged(nameof(IsEnableSave));
            SaveCommand = new Command(Save);
            // Clear drops the rows and forgets the EAN but leaves the prompt text as it is.
            ClearCommand = new Command(() =>
            {
                OpenForBottlings.Clear();
                scannedEan = null;
            });
            CloseCommand = new Command(() =>
            {
                // With nothing scanned the window closes at once; otherwise the user is asked
                // before the unsaved rows are dropped.
                if (!OpenForBottlings.Any())
                {
                    Close();
                    return;
                }

                PopupContent = new YesNoMessageViewModel(UIResources.Confirmation, UIResources.ConfirmationCancelOpenForBottlingOperation,
                    yes =>
                    {
                        PopupContent = null;
                        // Answering no keeps both the rows and the window.
                        if (yes) Close();
                    });
            });
        }

        public override string Title { get; set; } = UIResources.OpenForBottling;

        public string OperationMessage
        {
            get => operationMessage;
            private set
            {
                // Skips the change notification when the text is the same.
                if (operationMessage == value) return;
                operationMessage = value;
                RaisePropertyChanged(nameof(OperationMessage));
            }
        }

        public ObservableCollection<IOpenForBottling> OpenForBottlings { get; } = new ObservableCollection<IOpenForBottling>();

        public ICommand SaveCommand { get; }

        public ICommand ClearCommand { get; }

        public ICommand CloseCommand { get; }

        public bool IsEnableSave => OpenForBottlings.Any();

        public bool IsScanningCode
        {
            get => isScanningCode;
            private set
            {
                if (isScanningCode == value) return;
                isScanningCode = value;
                RaisePropertyChanged(nameof(IsScanningCode));
            }
        }

        /// <summary>The host's scanner reaches the window only while it is open.</summary>
        public override void OnWindowLoaded()
        {
            var notifications = deps.PluginNotifications.Value;
            // All three subscriptions go into one CompositeDisposable so Close can end them
            // together.
            subscriptions = new CompositeDisposable
            {
                notifications.CardScanning.Subscribe(_ => IsScanningCode = true),
                notifications.CardScanned.Subscribe(e =>
                {
                    IsScanningCode = false;
                    // Strips the surrounding line breaks and spaces. Null data passes through as
                    // null, and ProcessCode ignores it.
                    ProcessCode(e.Data?.Trim('\n').Trim('\r').Trim());
                    return false;
                }),
                notifications.CardScanningFailed.Subscribe(_ => IsScanningCode = false)
            };
        }

        /// <summary>
        /// Handles a scanned code on the main screen: an EAN proposes the product of the next
        /// stamp, a stamp is checked and goes to the product editor; anything refused is reported
        /// in an error popup.
        /// </summary>
        internal void ProcessCode(string code)
        {
            // A scan while any popup is open (error, product editor or confirmation) is logged and
            // dropped, so it cannot start a second flow behind the popup.
            if (string.IsNullOrEmpty(code) || PopupContent != null)
            {
                deps.Log.Value.Info($"Scanned code '{code}' is ignored on the current screen.");
                return;
            }

            deps.Log.Value.Info($"Scanned: {code}");
            try
            {
                // The EAN test runs first, so a code that passes it is never checked as a stamp.
                if (deps.BarcodeHelper.Value.IsEanValid(code))
                {
                    // Only remembered here; it takes effect when the next stamp is added.
                    scannedEan = code;
                    OperationMessage = UIResources.ScanExciseStamp;
                    return;
                }

                var error = CheckExciseStamp(code);
                if (error != null)
                {
                    ShowError(error);
                    return;
                }

                EditProduct(code);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while processing the scanned code: {e.ExceptionMessages()}");
                // An EGAIS data error shows its own user message when it has one, or else the
                // generic failed-check text. Any other error shows its exception message.
                ShowError(e is EgaisDataException egaisDataException
                    ? egaisDataException.GetFrontMarkCheckUserMessage() ?? UIResources.ExciseStampTestNotPassed
                    : e.Message);
            }
        }

        /// <summary>The reason the stamp cannot be opened, or null when it can.</summary>
        private string CheckExciseStamp(string exciseStamp)
        {
            // Checks run cheapest first: format, then this window's rows, then the local database,
            // then the remote checks.
            if (!deps.BarcodeHelper.Value.IsExciseStampValid(exciseStamp))
                return UIResources.ExciseStampIsInvalid;
            if (OpenForBottlings.Any(x => x.ExciseStamps.Contains(exciseStamp)))
                return UIResources.ExciseStampAlreadyScanned;
            var openedDate = deps.OpenForBottlingDbOperations.Value.GetExciseStampOpenedDate(null, exciseStamp, isCocktail);
            if (openedDate != null)
                return string.Format(UIResources.ExciseStampAlreadyOpenedForBottling, openedDate);

            var config = deps.ConfigService.Value.GetConfig();
            // The result of this call is not read, so only an exception from it stops the stamp,
            // through ProcessCode's catch.
            if (config.IsCheckExciseStampActivityInFront)
                deps.PluginOperations.Value.ExistsEgaisMarkInfo(new List<string> { exciseStamp }, config.FsrarId);
            // Any UTM result other than UtmExceptionResult counts as passing.
            if (config.IsCheckExciseStampActivityInUtm &&
                deps.UtmExchangeManager.Value.CheckExciseStampsAvailability(exciseStamp) is UtmExceptionResult utmError)
                return $"{UIResources.ExciseStampTestNotPassed}{Environment.NewLine}{utmError.Error}";
            return null;
        }

        private void EditProduct(string exciseStamp)
        {
            // Null products means the bottling data could not be built. errors then holds the
            // reasons, which are shown one per line.
            var products = deps.StrongAlcoholDataOperations.Value.GetOpenForBottlingData(out var errors);
            if (products == null)
            {
                ShowError(string.Join(Environment.NewLine, errors));
                return;
            }

            var config = deps.ConfigService.Value.GetConfig();
            // Takes the first EGAIS package for this stamp whose product is among the bottling
            // products; with no match, egaisProduct is the default tuple.
            var egaisProduct = deps.PluginOperations.Value.GetEgaisProductPackageVolumes(exciseStamp, config.FsrarId)
                .FirstOrDefault(x => products.Any(p => p.ProductId == x.productId));
            var eanProductId = scannedEan == null ? null : deps.PluginOperations.Value.GetProductByBarcode(scannedEan)?.Id;
            // Proposal order: the EGAIS product, then the EAN's product, then the first bottling
            // product. First throws on an empty list, and ProcessCode reports that.
            var product = products.FirstOrDefault(p => p.ProductId == egaisProduct.productId)
                          ?? products.FirstOrDefault(p => p.ProductId == eanProductId)
                          ?? products.First();
            // The EGAIS volume is used only when its product was chosen. For example, if the EAN's
            // product won, that product's own volume is proposed.
            var volume = egaisProduct.productId == product.ProductId ? egaisProduct.volume : product.Volume;

            // The stamp is added with whatever product and volume the editor returns; a null
            // result drops the stamp.
            PopupContent = new EditProductViewModel(product.ProductId, product.Name, volume, UIResources.OpenForBottling, false,
                approved =>
                {
                    PopupContent = null;
                    if (approved != null)
                    {
                        AddExciseStamp(exciseStamp, approved);
                    }
                }, new EditProductViewModelDependencies());
        }

        private void AddExciseStamp(string exciseStamp, StrongAlcoholProductForBottling product)
        {
            // Rows are keyed by product, volume and the current EAN, so the same product scanned
            // after a different EAN starts a new row.
            var row = OpenForBottlings.FirstOrDefault(x => x.ProductId == product.ProductId && x.Volume == product.Volume && x.Ean == scannedEan);
            if (row == null)
            {
                // Required volumes are computed only when a row is created, and later stamps on
                // the row leave them unchanged.
                var (inOpenOrders, inOrder) = GetRequiredVolumes(product.ProductId);
                // Sums the available volume of bottles already open for this product and converts
                // it to ml, truncating. For example, 0.35 and 0.2 give 350 + 200 = 550.
                var available = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                    .Where(x => x.ProductId == product.ProductId).Sum(x => (long)(x.GetAvailableVolume() * 1000));
                // The row's available volume is the open bottles plus this one, and its count of
                // scanned stamps starts at 1.
                OpenForBottlings.Add(new OpenForBottlingRow(product.ProductId, product.Name, new List<string> { exciseStamp }, scannedEan,
                    product.Volume, inOpenOrders, available + product.Volume, 1, inOrder));
            }
            else
            {
                // Each further stamp adds one more bottle of the row's volume to what is
                // available.
                row.ExciseStamps.Add(exciseStamp);
                row.ScannedMarksCount = row.ExciseStamps.Count;
                row.AvailableVolume += row.Volume;
            }

            deps.Log.Value.Info($"Excise stamp {exciseStamp} added for bottling: [{product.Name}], volume(ml): [{product.Volume}].");
            // Back to the first prompt; the remembered EAN is kept.
            OperationMessage = UIResources.ScanExciseStampOrEan;
        }

        /// <summary>
        /// The product's millilitres needed by the open orders, and by the window's order for each
        /// kind of alcohol (pure or cocktail).
        /// </summary>
        private (int InOpenOrders, List<(AlcoholProductType Type, int Volume)> InOrder) GetRequiredVolumes(Guid productId)
        {
            var db = deps.OpenForBottlingDbOperations.Value;
            // Menu-item rows that use this product, from both strong-alcohol and cocktail-liquor
            // items, keeping only those that are in use.
            var rows = db.GetStrongAlcoholMenuItemProductInfos().Concat(db.GetCocktailLiquorMenuItemProductInfos())
                .Where(r => r.RawProductId == productId && r.IsUse).ToList();
            var orders = StrongAlcoholOrderVolumeCalculator.GetOrdersRequiringVolume(deps.PluginOperations.Value);
            // Local helper that returns the required ml per product item in the given orders,
            // matched against these rows. An order with no items contributes nothing.
            List<(Guid productId, Guid menuItemId, int requiredMl)> Required(IEnumerable<IOrder> list) =>
                StrongAlcoholOrderVolumeCalculator.GetRequiredMl(list.SelectMany(o => o.Items?.OfType<IOrderProductItem>() ?? Enumerable.Empty<IOrderProductItem>()), rows);
            // Groups the window order's needs by the alcohol type of each item's menu row. For
            // example, two items of one type needing 50 and 40 ml give one entry of 90 ml.
            var inOrder = Required(orders.Where(o => o.Id == orderId))
                .GroupBy(x => rows.First(r => r.MenuItemId == x.menuItemId).AlcoholProductType)
                .Select(g => (g.Key, g.Sum(x => x.requiredMl))).ToList();
            // The open-orders total counts every order that needs volume, including the window's
            // own order.
            return (Required(orders).Sum(x => x.requiredMl), inOrder);
        }

        private void Save()
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                // One timestamp for all rows, used for both the records and the queued statuses.
                var now = DateTime.Now;
                var messages = new List<string>();
                // Iterates over a copy because each saved row is removed from the list. If a row
                // fails, the rows saved before it are already gone and the rest stay for another
                // try.
                foreach (var row in OpenForBottlings.ToList())
                {
                    // Stored in litres: 700 ml becomes 0.7.
                    deps.OpenForBottlingDbOperations.Value.AddOpenForBottling(row.ProductId, row.ProductName, row.ExciseStamps, row.Ean, now,
                        row.Volume / 1000m);
                    // Removed right after its record is written, so a retry after an error cannot
                    // write it twice.
                    OpenForBottlings.Remove(row);
                    deps.Log.Value.Info($"New product added for bottling - name: [{row.ProductName}], volume(ml): [{row.Volume}], excise stamps count of: [{row.ExciseStamps.Count}]");
                    messages.Add(row.ExciseStamps.Count > 1
                        ? string.Format(UIResources.ProductSuccessfullyPoppedForBottlingWithMarksCount, row.ProductName, row.Volume, row.ExciseStamps.Count)
                        : string.Format(UIResources.ProductSuccessfullyPoppedForBottling, row.ProductName, row.Volume));
                    // Status sending comes last and handles its own errors, so it never stops the
                    // loop.
                    SendOpenedStatus(row.ExciseStamps, config.FsrarId, now);
                }

                // Dismissing the summary closes the window.
                PopupContent = new OkMessageViewModel(UIResources.Message, string.Join(Environment.NewLine, messages), Close);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error($"Error while OpenForBottling save: {e.ExceptionMessages()}");
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// A failed send does not undo the opening: the stamps stay marked as not sent.
        /// </summary>
        private void SendOpenedStatus(List<string> exciseStamps, string fsrarId, DateTime now)
        {
            try
            {
                // The stamps are marked as sent only after queueing returns. An error in either
                // step is logged and reported to the host instead of being thrown.
                deps.PluginOperations.Value.AddEgaisMarkStatusIntoQueue(exciseStamps.Select(x => (x, fsrarId, ExciseStatus.Opened, now)).ToList());
                deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(exciseStamps, true);
            }
            catch (Exception e)
            {
                deps.Log.Value.Error("Error while AddOpenedExciseStampsDataIntoQueue.", e);
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, UIResources.CouldNotSendExciseStatusData);
            }
        }

        /// <summary>
        /// The error popup's OK only clears the popup and leaves the rows in place.
        /// </summary>
        private void ShowError(string message) => PopupContent = new OkMessageViewModel(UIResources.Error, message, () => PopupContent = null);

        private void Close()
        {
            // Scanner subscriptions end before the window closes; the null check covers a window
            // that never loaded.
            subscriptions?.Dispose();
            CloseBaseWindowAction?.Invoke();
        }
    }
}
