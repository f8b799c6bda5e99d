// Part of the host stand-in (Brarovo.Front.Api): the cashier's actions (orders, payment, returns, cafe session) and the notifications each raises.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.OperationContexts;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Host
{
    /// <summary>
    /// Each cashier action runs as one host operation: a notification handler that throws
    /// OperationCanceledException cancels it (the exception reaches the host program), and the
    /// order and screen changes it made reach OrderChanged/ScreenChanged subscribers when it ends,
    /// on the calling thread.
    /// </summary>
    public sealed partial class TerminalHost
    {
        private static readonly IReceiptPrinter ReceiptPrinter = new Printer();
        [ThreadStatic] private static int operationDepth;
        [ThreadStatic] private static bool isDelivering;
        [ThreadStatic] private static Queue<Action> undelivered;
        private readonly Dictionary<Guid, Order> orders = new Dictionary<Guid, Order>();
        private readonly Dictionary<Guid, Order> pastOrders = new Dictionary<Guid, Order>();
        private int lastOrderNumber;

        public IScreen CurrentScreen { get; private set; } = new HostScreen("Orders");
        public bool IsCafeSessionOpen { get; private set; }
        public int CafeSessionNumber { get; private set; }

        #region IOperationService: orders

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool excludeDeliveryOrders = false)
        {
            lock (sync)
                return orders.Values.Where(o => (includeDeleted || o.Status != OrderStatus.Deleted) && !(excludeDeliveryOrders && o.IsDeliveryOrder())).ToList();
        }

        /// <summary>An order of this cafe session; orders of closed sessions are past orders.</summary>
        public IOrder TryGetOrderById(Guid orderId)
        {
            lock (sync)
                return orders.TryGetValue(orderId, out var order) ? order : null;
        }

        public IOrder GetOrderById(Guid id) => TryGetOrderById(id) ?? throw new EntityNotFoundException($"Order {id} not found.");

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            var data = (FindAny(order.Id) ?? order as Order)?.ExternalData;
            return data != null && data.TryGetValue(key, out var item) ? item.Value : null;
        }

        public PastOrder GetPastOrder(Guid orderId)
        {
            Order order, source = null;
            lock (sync)
                if (!pastOrders.TryGetValue(orderId, out order) || order.StornedOrderId is Guid id && !pastOrders.TryGetValue(id, out source) && !orders.TryGetValue(id, out source))
                    return null;
            return new PastOrder
            {
                OrderId = order.Id,
                Number = order.Number,
                SourceOrderInfo = source == null ? null : new SourceOrderInfo { OrderId = source.Id, OrderNum = source.Number },
                Items = order.LiveItems.Select(i => new PastOrderItem { Id = i.Id, Product = i.Product, ProductSize = i.Size }).ToList()
            };
        }

        public IEditSession CreateEditSession() => new EditSession();

        /// <summary>
        /// Applies the session's changes together, or none of them when an order changed since the
        /// plug-in read it (EntityModifiedException).
        /// </summary>
        public void SubmitChanges(IEditSession editSession, ICredentials credentials) => Op(() =>
        {
            GetUser(credentials);
            var changes = ((EditSession)editSession).Changes.GroupBy(c => c.OrderId).ToList();
            lock (sync)
            {
                foreach (var change in changes)
                {
                    var order = orders.TryGetValue(change.Key, out var found) ? found : throw new EntityNotFoundException($"Order {change.Key} not found.");
                    if (change.Any(c => c.Revision >= 0 && c.Revision != order.Revision))
                        throw new EntityModifiedException($"Order {order.Number} was changed meanwhile.");
                }

                foreach (var change in changes)
                    Store(change.Aggregate(orders[change.Key], (order, c) => c.Change(order)), EntityChangeType.Updated);
            }

            ((EditSession)editSession).Changes.Clear();
        });

        public void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback) => Op(() =>
            callback(((CurrentScreen as OrderEditScreen)?.Order ?? throw new NotSupportedException("No order is open on the order edit screen."), this, ViewManager)));

        #endregion

        #region The cashier's actions

        public Order CreateOrder(Table table = null, bool isDelivery = false, Reserve reserve = null, bool isBanquet = false) => Op(() =>
        {
            if (!IsCafeSessionOpen)
                throw new InvalidOperationException("The cafe session is closed.");
            lock (sync)
                return Store(new Order
                {
                    Number = ++lastOrderNumber,
                    Tables = table == null ? new ITable[0] : new ITable[] { table },
                    OrderServiceType = isDelivery ? OrderServiceTypes.DeliveryByCourier : OrderServiceTypes.DineIn,
                    ReserveId = reserve?.Id,
                    IsBanquetOrder = isBanquet
                }.With(_ => { }), EntityChangeType.Added);
        });

        /// <summary>Shows the order on the order edit screen.</summary>
        public void OpenOrder(Guid orderId) => Op(() =>
        {
            GetOrderById(orderId);
            SetScreen(new OrderEditScreen(() => TryGetOrderById(orderId)));
        });

        /// <summary>Leaves for another screen (the orders list, the cash screen, …).</summary>
        public void ShowScreen(string name) => Op(() => SetScreen(new HostScreen(name)));

        /// <summary>Adds a product; markingCodes are the codes the cashier scanned, one a unit.</summary>
        public OrderItem AddItem(Guid orderId, Guid productId, decimal amount, ProductSize size = null, params string[] markingCodes)
        {
            var product = (Product)GetProductById(productId);
            var item = new OrderItem
            {
                Product = product, Size = size, Amount = amount, Price = size?.Price ?? product.Price, Codes = OrderItem.OperatorCodes(markingCodes),
                AssignedModifiers = product.Modifiers.Where(m => m.MinimumAmount > 0)
                    .Select(m => new ModifierItem { Product = m.Product, Amount = m.MinimumAmount, Price = ((Product)m.Product).Price }).ToList()
            };
            return (OrderItem)Edit(orderId, o => o.With(x => x.Items = x.Items.Concat(new[] { item }).ToList())).Items.Last();
        }

        public void AddModifier(Guid orderId, Guid itemId, Guid productId, decimal amount, params string[] markingCodes)
        {
            var product = (Product)GetProductById(productId);
            var modifier = new ModifierItem { Product = product, Amount = amount, Price = product.Price, Codes = OrderItem.OperatorCodes(markingCodes) };
            Edit(orderId, o => o.WithItem(itemId, i => i.AssignedModifiers = i.AssignedModifiers.Concat(new[] { modifier }).ToList()));
        }

        public void ChangeAmount(Guid orderId, Guid itemId, decimal amount) => Edit(orderId, o => o.WithItem(itemId, i => i.Amount = amount));

        /// <summary>Sends the order's new items to the kitchen (their PrintTime is set).</summary>
        public void PrintItems(Guid orderId) =>
            Edit(orderId, o => o.With(x => x.Items = x.Items.Select(i => ((OrderItem)i).With(y => y.PrintTime = y.PrintTime ?? DateTime.Now)).ToList()));

        /// <summary>Deletes items; printed ones are deleted with a removal type (raising PartialOrderItemsRemovalTypeSelected).</summary>
        public void DeleteItems(Guid orderId, RemovalType removalType, params Guid[] itemIds) => Op(() =>
        {
            if (removalType != null)
                Notifications.Raise(Notifications.PartialOrderItemsRemovalTypeSelected,
                    (orderId, Unpaid(orderId).LiveItems.Where(i => itemIds.Contains(i.Id)).Select(i => (i.Id, i.Amount)).ToList(), removalType.Id));
            Edit(orderId, o => o.With(x => x.Items = x.Items.Select(i => itemIds.Contains(i.Id) ? Deleted((OrderItem)i, removalType) : i).ToList()));
        });

        /// <summary>Prints the bill (BeforeOrderBill, then the order is in status Bill).</summary>
        public void BillOrder(Guid orderId) => Op(() =>
        {
            Notifications.Raise(Notifications.BeforeOrderBill, (Unpaid(orderId), ActingUser, this, ViewManager));
            Edit(orderId, o => o.With(x => x.Status = OrderStatus.Bill));
        });

        /// <summary>
        /// Pays the order: NavigatingToPaymentScreen, the payment screen, BeforeProceedOrderPayment;
        /// an order whose products are paid on several cash registers is split
        /// (OrderSplittedByCashRegisters); then one cheque a register (see Cheque). A cancelled
        /// payment returns to the order edit screen.
        /// </summary>
        public IReadOnlyList<ChequeResult> PayOrder(Guid orderId, ChequeTransferType transferType = ChequeTransferType.Put, bool ffd11Correction = false) => Op(() =>
        {
            var order = Unpaid(orderId);
            try
            {
                Notifications.Raise(Notifications.NavigatingToPaymentScreen,
                    (order, PointsOfSale.FirstOrDefault(p => p.CashRegister == RegisterOf(order.LiveItems.FirstOrDefault())), this, ViewManager, new PaymentContext()));
                SetScreen(new OrderPayScreen(() => TryGetOrderById(orderId)));
                Notifications.Raise(Notifications.BeforeProceedOrderPayment, (Unpaid(orderId), ViewManager, this));
                var results = SplitByCashRegisters(Unpaid(orderId)).Select(part => Cheque(part.Order, part.Register, transferType, false, ffd11Correction)).ToList();
                SetScreen(new HostScreen("Orders"));
                return results;
            }
            catch (OperationCanceledException)
            {
                SetScreen(new OrderEditScreen(() => TryGetOrderById(orderId)));
                throw;
            }
        });

        /// <summary>
        /// Returns a closed order in full: OrderStorned, RemovalTypeSelected, then a storno order
        /// (StornedOrderId = the order, with its external data) is paid back with a refund cheque on the order's register.
        /// </summary>
        public ChequeResult StornoOrder(Guid orderId, RemovalType removalType, ChequeTransferType transferType = ChequeTransferType.Put) => Op(() =>
        {
            var order = ClosedOrder(orderId);
            Notifications.Raise(Notifications.OrderStorned, (order, removalType.Id, ActingUser));
            Notifications.Raise(Notifications.RemovalTypeSelected, (orderId, removalType.Id));
            return Refund(order, order.LiveItems.Select(i => (i, i.Amount)), transferType);
        });

        /// <summary>Returns some items of a closed order (PartialOrderItemsRemovalTypeSelected, then a refund cheque).</summary>
        public ChequeResult ReturnItems(Guid orderId, RemovalType removalType, ChequeTransferType transferType, params (Guid itemId, decimal amount)[] items) => Op(() =>
        {
            var order = ClosedOrder(orderId);
            Notifications.Raise(Notifications.PartialOrderItemsRemovalTypeSelected, (orderId, items.Select(x => (x.itemId, x.amount)).ToList(), removalType.Id));
            return Refund(order, items.Select(x => (order.LiveItems.First(i => i.Id == x.itemId), x.amount)), transferType);
        });

        /// <summary>Deletes an unpaid order: BeforeDeleteOrder gets it with its items deleted by the removal type.</summary>
        public void DeleteOrder(Guid orderId, RemovalType removalType) => Op(() =>
        {
            var deleted = Unpaid(orderId).With(x =>
            {
                x.Status = OrderStatus.Deleted;
                x.Items = x.Items.Select(i => i.Deleted ? i : Deleted((OrderItem)i, removalType)).ToList();
            });
            Notifications.Raise(Notifications.BeforeDeleteOrder, (deleted, ActingUser, ViewManager));
            lock (sync)
                Store(deleted, EntityChangeType.Updated);
            if ((CurrentScreen as OrderEditScreen)?.Order?.Id == orderId)
                SetScreen(new HostScreen("Orders"));
        });

        /// <summary>Opens the cafe session (CafeSessionOpening) and the fiscal sessions of the registers.</summary>
        public void OpenCafeSession() => Op(() =>
        {
            if (IsCafeSessionOpen)
                throw new InvalidOperationException("The cafe session is open already.");
            Notifications.Raise(Notifications.CafeSessionOpening, (ReceiptPrinter, ViewManager));
            IsCafeSessionOpen = true;
            CafeSessionNumber++;
            foreach (var register in CashRegisters.Where(r => !r.IsVirtual))
            {
                register.SessionNumber++;
                register.SessionOpenedAt = DateTime.Now;
            }
        });

        /// <summary>Closes the cafe session (CafeSessionClosing); its closed and deleted orders become past orders.</summary>
        public void CloseCafeSession() => Op(() =>
        {
            if (!IsCafeSessionOpen)
                throw new InvalidOperationException("The cafe session is closed already.");
            Notifications.Raise(Notifications.CafeSessionClosing, (ReceiptPrinter, ViewManager));
            lock (sync)
                foreach (var order in orders.Values.Where(o => o.Status == OrderStatus.Closed || o.Status == OrderStatus.Deleted).ToList())
                {
                    orders.Remove(order.Id);
                    pastOrders[order.Id] = order;
                }

            IsCafeSessionOpen = false;
            foreach (var register in CashRegisters)
                register.SessionOpenedAt = null;
        });

        /// <summary>A card or code read by the reader (null: the reading failed); true when a subscriber took it.</summary>
        public bool ScanCard(string data) => Op(() =>
        {
            Notifications.Raise(Notifications.CardScanning, VoidValue.Instance);
            if (data != null)
                return Notifications.Raise(Notifications.CardScanned, new CardScannedEventArgs(data)).Any(taken => taken);
            Notifications.Raise(Notifications.CardScanningFailed, VoidValue.Instance);
            return false;
        });

        /// <summary>Tells subscribers a product of Products was changed.</summary>
        public void ChangeProduct(Product product) => Op(() => Deliver(() => Notifications.Publish(Notifications.ProductChanged, product)));

        #endregion

        /// <summary>
        /// A fiscal document: BeforeDoChequeAction (or, for an FFD 1.1 correction, its correction
        /// member) of every processor, whose Sales replace the task's; then the register prints
        /// (ErrorResult when it fails or is virtual); AfterDoChequeAction; the order closes
        /// unless the register failed.
        /// </summary>
        private ChequeResult Cheque(Order order, CashRegister register, ChequeTransferType transferType, bool isRefund, bool ffd11Correction)
        {
            var task = ffd11Correction ? new Ffd11CorrectionTask() : new ChequeTask();
            task.OrderId = order.Id;
            task.IsRefund = isRefund;
            task.OperationTime = DateTime.Now;
            task.DocumentType = ffd11Correction ? "Ffd11Correction" : isRefund ? "Refund" : "Sale";
            task.Sales = order.LiveItems.SelectMany(i => new[] { Sale(i.Product, i.Price, i.Amount, i.Codes, transferType, order.Discounts.Sum(d => d.DiscountSumByOrderItemId.TryGetValue(i.Id, out var s) ? s : 0)) }
                .Concat(i.AssignedModifiers.OfType<ModifierItem>().Select(m => Sale(m.Product, m.Price, m.Amount, m.Codes, transferType, 0)))).ToList();
            foreach (var processor in ChequeTaskProcessors)
            {
                var before = task is Ffd11CorrectionTask correction
                    ? processor.BeforeDoFfd11CorrectionOnPaymentOrderAction(correction, register, ViewManager)
                    : processor.BeforeDoChequeAction(task, register, new CashRegisterChequeExtensions(), ViewManager);
                task.Sales = before?.Sales ?? task.Sales;
            }

            var result = register.IsFailing ? new ErrorResult($"Fiscal register {register.Name} does not answer.")
                : register.IsVirtual ? new ErrorResult($"{register.Name} is virtual: no fiscal document is printed.")
                : new PostResult();
            if (!(result is ErrorResult))
                register.ChequeNumber++;
            foreach (var processor in ChequeTaskProcessors)
            {
                try
                {
                    if (task is Ffd11CorrectionTask correction)
                        processor.AfterDoFfd11CorrectionOnPaymentOrderAction(correction, result, register, this, ViewManager);
                    else
                        processor.AfterDoChequeAction(task, result, register, this, ViewManager);
                }
                catch (Exception ex)
                {
                    Log.Error("A cheque task processor failed after the cheque.", ex);
                }
            }

            if (!register.IsFailing)
                order = Edit(order.Id, o => o.With(x => (x.Status, x.CloseTime, x.CashRegister) = (OrderStatus.Closed, DateTime.Now, register)));
            return new ChequeResult(order, register, task, result);
        }

        private static ChequeSale Sale(Data.Assortment.IProduct product, decimal price, decimal amount, IReadOnlyList<IReadOnlyList<IdentifierCodeEntry>> codes,
            ChequeTransferType transferType, decimal discount)
        {
            var code = codes?.SelectMany(unit => unit).FirstOrDefault()?.Code.Value;
            return new ChequeSale(product.Name, product.Number, price, amount, null, null, null, discount, 0, price * amount - discount, null, transferType)
            {
                ProductId = product.Id,
                IsTaxable = true,
                // The registers work to FFD 1.2: every line has its data, with the scanned code if any.
                Ffd12 = new Ffd12ChequeSaleData(code)
            };
        }

        private ChequeResult Refund(Order order, IEnumerable<(OrderItem Item, decimal Amount)> items, ChequeTransferType transferType)
        {
            Order storno;
            lock (sync)
                storno = Store(new Order
                {
                    Number = ++lastOrderNumber,
                    Status = OrderStatus.Bill,
                    StornedOrderId = order.Id,
                    Tables = order.Tables,
                    OrderServiceType = order.OrderServiceType,
                    ExternalData = order.ExternalData,
                    Items = items.Select(x => x.Item.With(i => (i.Id, i.Amount) = (Guid.NewGuid(), x.Amount))).ToList()
                }.With(_ => { }), EntityChangeType.Added);
            return Cheque(storno, order.CashRegister as CashRegister ?? RegisterOf(null), transferType, true, false);
        }

        private List<(Order Order, CashRegister Register)> SplitByCashRegisters(Order order)
        {
            var parts = order.LiveItems.GroupBy(RegisterOf).ToList();
            if (parts.Count < 2)
                return new List<(Order, CashRegister)> { (order, parts.FirstOrDefault()?.Key ?? RegisterOf(null)) };
            var children = parts.Select(part => (Order: order.With(x =>
            {
                (x.Id, x.Number) = (Guid.NewGuid(), 0);
                x.Items = part.ToList();
            }), Register: part.Key)).ToList();
            Notifications.Raise(Notifications.OrderSplittedByCashRegisters, (order, children.Select(c => c.Order.Id).ToArray(), ActingUser));
            lock (sync)
            {
                Store(order.With(x => x.Status = OrderStatus.Deleted), EntityChangeType.Updated);
                return children.Select(c => (Store(c.Order.With(x => x.Number = ++lastOrderNumber), EntityChangeType.Added), c.Register)).ToList();
            }
        }

        /// <summary>The register of the point of sale of the item's cooking place type, else the first one.</summary>
        private CashRegister RegisterOf(OrderItem item) =>
            TryGetPointOfSaleByCookingPlaceType(item?.Product.CookingPlaceType)?.CashRegister as CashRegister
            ?? PointsOfSale.FirstOrDefault()?.CashRegister as CashRegister ?? CashRegisters.FirstOrDefault() ?? throw new InvalidOperationException("The terminal has no cash register.");

        private static OrderItem Deleted(OrderItem item, RemovalType removalType) =>
            item.With(i => (i.Deleted, i.DeletionMethod) = (true, removalType == null ? null : new DeletionMethod { RemovalType = removalType }));

        private Order Unpaid(Guid orderId)
        {
            var order = (Order)GetOrderById(orderId);
            return order.Status == OrderStatus.New || order.Status == OrderStatus.Bill ? order : throw new InvalidOperationException($"Order {order.Number} is {order.Status}.");
        }

        private Order ClosedOrder(Guid orderId)
        {
            var order = FindAny(orderId) ?? throw new EntityNotFoundException($"Order {orderId} not found.");
            return order.Status == OrderStatus.Closed ? order : throw new InvalidOperationException($"Order {order.Number} is {order.Status}.");
        }

        private Order FindAny(Guid orderId)
        {
            lock (sync)
                return orders.TryGetValue(orderId, out var order) || pastOrders.TryGetValue(orderId, out order) ? order : null;
        }

        private Order Edit(Guid orderId, Func<Order, Order> change) => Op(() =>
        {
            lock (sync)
                return Store(change(Unpaid(orderId)), EntityChangeType.Updated);
        });

        /// <summary>Keeps the order's new snapshot; OrderChanged is delivered when the operation ends.</summary>
        private Order Store(Order order, EntityChangeType changeType)
        {
            orders[order.Id] = order;
            Deliver(() => Notifications.Publish(Notifications.OrderChanged, new EntityChangedEventArgs<IOrder>(order, changeType)));
            return order;
        }

        private void SetScreen(IScreen screen)
        {
            CurrentScreen = screen;
            Deliver(() => Notifications.Publish(Notifications.ScreenChanged, screen));
        }

        private void Op(Action operation) => Op(() =>
        {
            operation();
            return 0;
        });

        private T Op<T>(Func<T> operation)
        {
            operationDepth++;
            try
            {
                return operation();
            }
            finally
            {
                if (--operationDepth == 0 && !isDelivering)
                    DeliverAll();
            }
        }

        private void Deliver(Action raise) => (undelivered ?? (undelivered = new Queue<Action>())).Enqueue(raise);

        private void DeliverAll()
        {
            isDelivering = true;
            try
            {
                while (undelivered?.Count > 0)
                {
                    try
                    {
                        undelivered.Dequeue()();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("A plug-in's handler failed.", ex);
                    }
                }
            }
            finally
            {
                isDelivering = false;
            }
        }

        private sealed class PaymentContext : INavigatingToPaymentScreenOperationContext
        {
        }

        /// <summary>Changes to orders, applied by SubmitChanges on the snapshots the plug-in read.</summary>
        private sealed class EditSession : IEditSession
        {
            public readonly List<(Guid OrderId, int Revision, Func<Order, Order> Change)> Changes = new List<(Guid, int, Func<Order, Order>)>();

            public bool HasChanges => Changes.Count > 0;

            public void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItem orderItem, IOrder order) =>
                Add(order, o => o.WithItem(orderItem.Id, i => i.Amount = amount));

            public void DeleteOrderItem(IOrder order, IOrderRootItem orderItem) => Add(order, o => o.WithItem(orderItem.Id, i => i.Deleted = true));

            public void DeleteOrderModifierItem(IOrder order, IOrderProductItem orderItem, IOrderModifierItem modifierItem) =>
                Add(order, o => o.WithItem(orderItem.Id, i => i.AssignedModifiers = i.AssignedModifiers.Where(m => m.Id != modifierItem.Id).ToList()));

            public void DeleteDiscount(IOrder order, IAppliedDiscountItem discount) =>
                Add(order, o => o.With(x => x.Discounts = x.Discounts.Where(d => d.DiscountType.Id != discount.DiscountType.Id).ToList()));

            public void AddFlexibleSumDiscount(Data.Assortment.IDiscountType discountType, IReadOnlyDictionary<IOrderProductItem, decimal> discountSums, IOrder order) =>
                Add(order, o => o.With(x => x.Discounts = x.Discounts.Where(d => d.DiscountType.Id != discountType.Id)
                    .Concat(new[] { new AppliedDiscount { DiscountType = discountType, DiscountSumByOrderItemId = discountSums.ToDictionary(s => s.Key.Id, s => s.Value) } }).ToList()));

            public void AddOrderExternalData(string key, ExternalDataItem externalData, IOrder order) =>
                Add(order, o => o.With(x => x.ExternalData = x.ExternalData.Where(d => d.Key != key).Concat(new[] { new KeyValuePair<string, ExternalDataItem>(key, externalData) })
                    .ToDictionary(d => d.Key, d => d.Value)));

            private void Add(IOrder order, Func<Order, Order> change) => Changes.Add((order.Id, (order as Order)?.Revision ?? -1, change));
        }
    }
}
