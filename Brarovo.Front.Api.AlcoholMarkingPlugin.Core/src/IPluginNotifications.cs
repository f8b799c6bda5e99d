/*
 * Declares the host events the plugin listens to. Order, screen and product changes come as
 * IObservable streams. Every other event is an INotification whose payload, usually a named tuple,
 * carries the order, user and UI services that belong to that moment. Handlers therefore receive
 * everything they need in one value rather than fetching it afterwards.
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
	/// Уведомления, необходимые плагину
	/// Контейнер использует этот интерфейс для инжектирования областей видимости событий
	/// </summary>
	public interface IPluginNotifications
	{
		IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
		IObservable<IScreen> ScreenChanged { get; }

		/// <summary>
		/// A single tuple bundles the order, its point of sale, the operation and view services and
		/// the payment-screen context, so a handler gets them all together.
		/// </summary>
		INotification<(
			IOrder order,
			IPointOfSale pointOfSale,
			IOperationService operationService,
			IViewManager viewManager,
			INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; }

		INotification<(IOrder order, IUser user, IOperationService operationService, IViewManager viewManager)> BeforeOrderBill { get; }
		INotification<(Guid orderId, Guid removalTypeId)> RemovalTypeSelected { get; }

		/// <summary>
		/// Partial removal lists each affected item as an id with its amount; the amount is a
		/// decimal, so fractional quantities fit.
		/// </summary>
		INotification<(
			Guid orderId,
			IReadOnlyCollection<(Guid id, decimal amount)> items,
			Guid removalTypeId)> PartialOrderItemsRemovalTypeSelected { get; }

		INotification<(IOrder order, Guid removalTypeId, IUser user)> OrderStorned { get; }
		INotification<(IOrder order, IUser user, IViewManager viewManager)> BeforeDeleteOrder { get; }
		/// <summary>
		/// The payload pairs the parent order with an array of child order ids rather than the
		/// child orders, so a handler that needs the children must look them up by id.
		/// </summary>
		INotification<(IOrder parent, Guid[] childrenIds, IUser user)> OrderSplittedByCashRegisters { get; }
		INotification<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionOpening { get; }
		INotification<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionClosing { get; }
		INotification<(IOrder order, IViewManager viewManager, IOperationService operationService)> BeforeProceedOrderPayment { get; }
		IObservable<IProduct> ProductChanged { get; }
		INotification<VoidValue> CardScanning { get; }
		INotification<CardScannedEventArgs, bool> CardScanned { get; }
		INotification<VoidValue> CardScanningFailed { get; }
	}
}
