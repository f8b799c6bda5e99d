/*
 * Exposes the host's notification streams to the plugin through the IPluginNotifications
 * interface, with each property returning the matching member of PluginContext.Notifications.
 * Nothing is cached or wrapped, so subscribers get the host's own observables and notifications,
 * and the class keeps no state of its own. The IObservable properties carry a single changed
 * object or event argument, while most INotification properties carry a tuple of the order, user,
 * operation service or view manager that belongs to the event.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.OperationContexts;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public class PluginNotifications : IPluginNotifications
    {
        /// <summary>
        /// Each property is expression-bodied, so PluginContext.Notifications is read again on
        /// every access rather than captured once.
        /// </summary>
        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => PluginContext.Notifications.OrderChanged;

        public IObservable<IScreen> ScreenChanged => PluginContext.Notifications.ScreenChanged;

        public INotification<(IOrder Order, IPointOfSale PosState, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext NavigatingToPaymentOperationContext)> NavigatingToPaymentScreen => PluginContext.Notifications.NavigatingToPaymentScreen;

        public INotification<(IOrder Order, IUser AuthUser, IOperationService OperationService, IViewManager ViewManager)> BeforeOrderBill => PluginContext.Notifications.BeforeOrderBill;

        public INotification<(IOrder Order, IViewManager ViewManager, IOperationService OperationService)> BeforeProceedOrderPayment => PluginContext.Notifications.BeforeProceedOrderPayment;

        /// <summary>
        /// Only ids are carried, so a handler that needs order or item details has to look them up
        /// itself.
        /// </summary>
        public INotification<(Guid OrderId, Guid OrderItemId)> RemovalTypeSelected => PluginContext.Notifications.RemovalTypeSelected;

        /// <summary>
        /// Each item pairs an order item id with an amount, so one selection can cover several
        /// items, each at a partial quantity.
        /// </summary>
        public INotification<(Guid OrderId, IReadOnlyCollection<(Guid OrderItemId, decimal Amount)> ItemsWithCounts, Guid RemovalTypeId)> PartialOrderItemsRemovalTypeSelected => PluginContext.Notifications.PartialOrderItemsRemovalTypeSelected;

        public INotification<(IOrder Order, Guid RemovalTypeId, IUser AuthUser)> OrderStorned => PluginContext.Notifications.OrderStorned;

        public INotification<(IOrder Order, IUser AuthUser, IViewManager ViewManager)> BeforeDeleteOrder => PluginContext.Notifications.BeforeDeleteOrder;

        public INotification<(IOrder Order, Guid[] OrderItemsIds, IUser AuthUser)> OrderSplittedByCashRegisters => PluginContext.Notifications.OrderSplittedByCashRegisters;

        public INotification<(IReceiptPrinter ReceiptPrinter, IViewManager ViewManager)> CafeSessionOpening => PluginContext.Notifications.CafeSessionOpening;

        public INotification<(IReceiptPrinter ReceiptPrinter, IViewManager ViewManager)> CafeSessionClosing => PluginContext.Notifications.CafeSessionClosing;

        public IObservable<IProduct> ProductChanged => PluginContext.Notifications.ProductChanged;

        public INotification<VoidValue> CardScanning => PluginContext.Notifications.CardScanning;

        /// <summary>
        /// This is the only notification here with a second type argument, bool, besides its
        /// payload type; the others take just a payload type.
        /// </summary>
        public INotification<CardScannedEventArgs, bool> CardScanned => PluginContext.Notifications.CardScanned;

        public INotification<VoidValue> CardScanningFailed => PluginContext.Notifications.CardScanningFailed;
    }
}
