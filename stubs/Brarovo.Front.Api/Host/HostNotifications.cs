// Part of the host stand-in (Brarovo.Front.Api): the host's notifications, raised by TerminalHost at the moments a POS raises them.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.OperationContexts;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Host
{
    public sealed class HostNotifications : INotificationService
    {
        private readonly ILog log;

        internal HostNotifications(ILog log) => this.log = log;

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; } = new HostObservable<EntityChangedEventArgs<IOrder>>();
        public IObservable<IScreen> ScreenChanged { get; } = new HostObservable<IScreen>();
        public IObservable<IProduct> ProductChanged { get; } = new HostObservable<IProduct>();
        public INotification<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; } =
            new HostNotification<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();
        public INotification<(IOrder order, IUser user, IOperationService operationService, IViewManager viewManager)> BeforeOrderBill { get; } =
            new HostNotification<(IOrder, IUser, IOperationService, IViewManager)>();
        public INotification<(Guid orderId, Guid removalTypeId)> RemovalTypeSelected { get; } = new HostNotification<(Guid, Guid)>();
        public INotification<(Guid orderId, IReadOnlyCollection<(Guid id, decimal amount)> items, Guid removalTypeId)> PartialOrderItemsRemovalTypeSelected { get; } =
            new HostNotification<(Guid, IReadOnlyCollection<(Guid, decimal)>, Guid)>();
        public INotification<(IOrder order, Guid removalTypeId, IUser user)> OrderStorned { get; } = new HostNotification<(IOrder, Guid, IUser)>();
        public INotification<(IOrder order, IUser user, IViewManager viewManager)> BeforeDeleteOrder { get; } = new HostNotification<(IOrder, IUser, IViewManager)>();
        public INotification<(IOrder parent, Guid[] childrenIds, IUser user)> OrderSplittedByCashRegisters { get; } = new HostNotification<(IOrder, Guid[], IUser)>();
        public INotification<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionOpening { get; } = new HostNotification<(IReceiptPrinter, IViewManager)>();
        public INotification<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionClosing { get; } = new HostNotification<(IReceiptPrinter, IViewManager)>();
        public INotification<(IOrder order, IViewManager viewManager, IOperationService operationService)> BeforeProceedOrderPayment { get; } =
            new HostNotification<(IOrder, IViewManager, IOperationService)>();
        public INotification<VoidValue> CardScanning { get; } = new HostNotification<VoidValue>();
        public INotification<CardScannedEventArgs, bool> CardScanned { get; } = new HostNotification<CardScannedEventArgs, bool>();
        public INotification<VoidValue> CardScanningFailed { get; } = new HostNotification<VoidValue>();

        /// <summary>
        /// Calls each subscriber in turn. OperationCanceledException from one stops the rest and
        /// reaches the host's caller (the operation is cancelled); other exceptions are logged.
        /// </summary>
        internal void Raise<T>(INotification<T> notification, T value) => ((HostNotification<T>)notification).Raise(value, log);

        internal IReadOnlyList<TResult> Raise<T, TResult>(INotification<T, TResult> notification, T value) => ((HostNotification<T, TResult>)notification).Raise(value, log);

        internal void Publish<T>(IObservable<T> observable, T value) => ((HostObservable<T>)observable).Raise(value, log);
    }

    /// <summary>The subscribers of one notification; Count tells how many there are.</summary>
    public class Subscribers<THandler>
    {
        private readonly List<THandler> handlers = new List<THandler>();

        public int Count
        {
            get { lock (handlers) return handlers.Count; }
        }

        protected IDisposable Add(THandler handler)
        {
            lock (handlers) handlers.Add(handler);
            return Disposable.Create(() => { lock (handlers) handlers.Remove(handler); });
        }

        protected IReadOnlyList<TResult> Call<TResult>(Func<THandler, TResult> call, ILog log)
        {
            THandler[] snapshot;
            lock (handlers) snapshot = handlers.ToArray();
            var results = new List<TResult>();
            foreach (var handler in snapshot)
            {
                try
                {
                    results.Add(call(handler));
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    log.Error("A plug-in's notification handler failed.", ex);
                }
            }

            return results;
        }
    }

    public sealed class HostNotification<T> : Subscribers<Action<T>>, INotification<T>
    {
        public IDisposable Subscribe(Action<T> handler) => Add(handler);

        internal void Raise(T value, ILog log) => Call(h => { h(value); return 0; }, log);
    }

    public sealed class HostNotification<T, TResult> : Subscribers<Func<T, TResult>>, INotification<T, TResult>
    {
        public IDisposable Subscribe(Func<T, TResult> handler) => Add(handler);

        internal IReadOnlyList<TResult> Raise(T value, ILog log) => Call(h => h(value), log);
    }

    public sealed class HostObservable<T> : Subscribers<IObserver<T>>, IObservable<T>
    {
        public IDisposable Subscribe(IObserver<T> observer) => Add(observer);

        internal void Raise(T value, ILog log) => Call(o => { o.OnNext(value); return 0; }, log);
    }
}
