/*
 * Exposes the host's notification streams to the plugin under the IPluginNotifications contract.
 * Each property forwards to the member of the same name on PluginContext.Notifications. Every
 * property is expression-bodied, so the host object is looked up again on each read, and nothing
 * is cached or wrapped. Subscribing through this class is therefore the same as subscribing to the
 * object the host returns.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.OperationContexts;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
	/// <summary>
	/// The class has no fields. A stream read from a property and then stored keeps the object
	/// returned at that moment, and later reads fetch it again.
	/// </summary>
	public class PluginNotifications : IPluginNotifications
	{
		/// <summary>
		/// The IObservable members (order, screen and product changes) are returned as they are, so
		/// Subscribe goes straight to the host's observable.
		/// </summary>
		public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => PluginContext.Notifications.OrderChanged;
		public IObservable<IScreen> ScreenChanged => PluginContext.Notifications.ScreenChanged;
		/// <summary>
		/// This layer neither reorders nor filters the tuple payload; handlers see exactly the
		/// elements the host supplies.
		/// </summary>
		public INotification<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen => PluginContext.Notifications.NavigatingToPaymentScreen;
		public INotification<(IOrder order, IUser user, IOperationService operationService, IViewManager viewManager)> BeforeOrderBill => PluginContext.Notifications.BeforeOrderBill;
		public INotification<(Guid orderId, Guid removalTypeId)> RemovalTypeSelected => PluginContext.Notifications.RemovalTypeSelected;
		public INotification<(Guid orderId, IReadOnlyCollection<(Guid id, decimal amount)> items, Guid removalTypeId)> PartialOrderItemsRemovalTypeSelected => PluginContext.Notifications.PartialOrderItemsRemovalTypeSelected;
		public INotification<(IOrder order, Guid removalTypeId, IUser user)> OrderStorned => PluginContext.Notifications.OrderStorned;
		public INotification<(IOrder order, IUser user, IViewManager viewManager)> BeforeDeleteOrder => PluginContext.Notifications.BeforeDeleteOrder;
		public INotification<(IOrder parent, Guid[] childrenIds, IUser user)> OrderSplittedByCashRegisters => PluginContext.Notifications.OrderSplittedByCashRegisters;
		public INotification<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionOpening => PluginContext.Notifications.CafeSessionOpening;
		public INotification<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionClosing => PluginContext.Notifications.CafeSessionClosing;
		public INotification<(IOrder order, IViewManager viewManager, IOperationService operationService)> BeforeProceedOrderPayment => PluginContext.Notifications.BeforeProceedOrderPayment;
		public IObservable<IProduct> ProductChanged => PluginContext.Notifications.ProductChanged;
		public INotification<VoidValue> CardScanning => PluginContext.Notifications.CardScanning;
		/// <summary>
		/// CardScanned is the only member with two type arguments, and the bool is forwarded along
		/// with the event args untouched.
		/// </summary>
		public INotification<CardScannedEventArgs, bool> CardScanned => PluginContext.Notifications.CardScanned;
		public INotification<VoidValue> CardScanningFailed => PluginContext.Notifications.CardScanningFailed;
	}
}
