/*
 * Listens to order, screen, payment, bill, deletion and split notifications from PluginContext
 * and, depending on flags in the local config, fills marking codes on the order, recalculates
 * draught beer data, checks strong alcohol sale time and volume, or hands items to DoOrderReturn.
 * The constructor wires every handler into one CompositeDisposable and, if draught beer or strong
 * alcohol is enabled at that moment, adds a button to the order edit screen. Each handler reads
 * the config again when its event fires. Handlers share state through fields such as
 * currentScreen, which gates the bill-time draught beer step, and isOrderReturned, set by the
 * storno notification.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using Common.Extensions;
    using Common.Interfaces;

    using Core;
    using Core.Extensions;
    using Core.LocalConfigs;
    using Core.LocalDb.Models;
    using Core.SimpleIoC;

    using Brarovo.Front.Api.Data.Common;
    using Data.Interfaces;
    using Brarovo.Front.Api.Data.Orders;
    using Brarovo.Front.Api.Data.Screens;
    using Brarovo.Front.Api.Data.Security;
    using Brarovo.Front.Api.Data.Organization;
    using Brarovo.Front.Api.UI;

    using Localization;
    using Managers;
    using Brarovo.Front.Api.OperationContexts;
    using Views;

    /// <summary>
    /// Отслеживает статус заказа - был ли он оплачен, возвращен и т.д.
    /// На основании этой информации обновляет остатки, проверяет или добавляет ШК к товарам и т.д.
    /// </summary>
    public partial class OrdersTracker : IDisposable
    {
        /// <summary>
        /// SVG-style path data passed as the last argument of AddButtonToOrderEditScreen when the
        /// keg-to-tap button is registered; it is layout data only and no logic reads it.
        /// </summary>
        private const string ConnectKegToTapButtonPath = "M324.47,325.23c6.02,0,11.51-.04,17,.01,4.7.05,6.95,2.23,6.99,6.85.07,7.37.06,14.75,0,22.12-.04,4.7-2.24,6.99-6.86,6.99-35.38.03-70.76.03-106.15,0-4.71,0-6.96-2.22-7-6.85-.07-7.37-.06-14.75,0-22.12.04-4.85,2.25-6.97,7.21-7.01,5.47-.04,10.94-.01,16.59-.01v-180.98c-7.47-1.22-14.95-2.49-22.46-3.6-.66-.1-1.45.96-2.23,1.37-2.09,1.09-4.17,2.9-6.33,3.03-6.73.4-13.49.15-20.25.14-6.51,0-8.1-1.44-8.83-8.29-6.6,2.35-13.25,3.14-20.07,1.14-.7-.21-1.82.59-2.6,1.13-4,2.78-7.87,5.77-11.96,8.4-2.5,1.61-3.71,3.73-4.53,6.48-4.83,16.11-9.77,32.18-14.73,48.25-1.54,4.99-4.45,6.34-9.55,4.54-7.06-2.48-14.11-5.02-21.14-7.59-4.75-1.73-6-4.17-4.5-8.99,4.82-15.36,9.69-30.7,14.53-46.05.37-1.17.72-2.35,1.27-4.14-8.31.61-16.21,1.35-24.12,1.72-4.58.21-9.34.54-13.76-.41-13.39-2.88-22.07-15.68-20.56-29.44,1.46-13.33,12.97-23.89,26.53-23.8,7.22.05,14.44.93,21.85,1.45.96-7.49-.06-14.68-1.46-21.91-2.4-12.38-4.79-24.77-6.63-37.24-1.57-10.63,2.66-19.23,11.6-25.03,9.11-5.9,18.77-5.93,27.93-.13,9.01,5.71,13.34,14.32,11.81,24.92-1.98,13.71-5.09,27.25-7.02,40.97-.89,6.35-.15,12.92-.15,19.97,3.36,0,7.06.1,10.74-.08.79-.04,1.66-.94,2.3-1.63,10.61-11.45,25.28-13.47,38.77-5.42,1.19.71,2.77,1.08,4.17,1.1,6.87.11,13.76-.18,20.62.19,2.05.11,4.03,1.88,6.02,2.92.87.46,1.78,1.55,2.54,1.44,7.4-1.07,14.77-2.34,22.38-3.59v-4.35c0-24.13,0-48.25,0-72.38,0-6.35,1.87-8.2,8.29-8.2,18.5,0,37.01,0,55.51,0,6.35,0,8.22,1.88,8.22,8.29,0,103.5,0,207,0,310.5v5.27ZM312.21,325.05V37.47h-47.57v287.58h47.57ZM121.14,79.34c0,4.71,0,9.07,0,13.43,0,7.25-2.34,9.53-9.46,9.05-7.61-.51-15.2-1.36-22.81-1.57-2.98-.08-6.29.62-8.94,1.97-6.13,3.12-8.85,10.4-6.98,16.98,1.96,6.92,7.77,11.42,15.07,11.05,11.73-.59,23.45-1.52,35.16-2.36.8-.06,1.69-.42,2.34-.9,7.12-5.28,14.08-10.77,21.34-15.85,2.88-2.02,4.37-4.19,3.77-8.05-3.52,0-7.14.06-10.74-.01-5.39-.1-7.44-2.21-7.47-7.59-.03-5.33,0-10.67,0-16.16h-11.25ZM127.76,193.74c.41-1.07.76-1.84,1.01-2.64,4.69-14.86,9.26-29.76,14.15-44.55.79-2.4,2.61-4.86,4.63-6.39,8.27-6.25,16.87-12.06,25.19-18.25,1.66-1.24,3.46-3.35,3.64-5.2.17-1.8-1.24-4.28-2.73-5.58-2.24-1.95-4.91-1.01-7.22.65-8.22,5.9-16.25,12.11-24.77,17.55-6.42,4.1-10.06,9.46-12.14,16.69-4.17,14.47-8.97,28.76-13.61,43.43,4.04,1.46,7.85,2.84,11.86,4.29ZM240.72,337.38v11.55h95.53v-11.55h-95.53ZM137.75,43.05c.85-4.72,1.8-9.35,2.5-14.02,1.21-8.11-4.93-15.23-13.35-15.64-7.83-.38-14.94,6.11-14.47,13.88.32,5.29,1.65,10.51,2.54,15.78h22.78ZM228.58,102.25v25.88c7.9,1.3,15.7,2.58,23.65,3.89v-33.68c-7.99,1.32-15.73,2.6-23.65,3.92ZM264.63,24.93h47.54v-11.58h-47.54v11.58ZM166.15,98.69c7.95-1.31,14.39.65,18.97,6.89,4.64,6.32,4.47,13.15.85,20.15,6.84-1.66,11.94-8.17,12.39-15.43.5-7.96-4.4-15.41-11.88-18.08-7.41-2.65-15.24-.31-20.34,6.46ZM208.29,97.31c3.16,12.5,2.39,19.26-2.19,27.42-1.32,2.35-1.46,5.36-2.18,8.27h12.28v-35.69h-7.91ZM117.23,55.35c.79,4.16,1.5,7.92,2.24,11.83,4.17,0,8.04.1,11.9-.08.81-.04,2.1-.95,2.28-1.67.78-3.25,1.23-6.58,1.83-10.08h-18.24Z\r\n                                            M59.12,361.88c-2.32-1-3.75-1.45-5.02-2.18-16.55-9.52-33.1-19.06-49.62-28.64-4.49-2.6-5.23-5.41-2.65-9.960,7.56-13.34,15.08-26.7,22.79-39.95,6.37-10.94,9.22-22.82,10.14-35.28.95-12.76,4.48-24.77,10.61-35.98,3.77-6.9,7.75-13.68,11.72-20.47,2.46-4.2,5.42-4.97,9.73-2.49,27.04,15.57,54.06,31.17,81.07,46.79,3.96,2.29,5.2,5.23,3.21,8.66-6.81,11.75-12.48,24.32-22.07,34.2-5.27,5.44-11.03,10.55-17.18,14.95-11.08,7.92-20.1,17.47-26.77,29.35-6.79,12.08-13.76,24.05-20.85,35.95-1.21,2.03-3.45,3.45-5.1,5.05ZM128.51,257.31c-.43-.15-.67-.34-.87-.29-1.81.44-3.65.83-5.42,1.41-16.54,5.43-32.08,3.96-46.88-5.79-7.84-5.17-16.81-5.92-25.99-3.97-2.1.45-2.89,1.32-3.35,3.62-1.59,7.92-2.62,16.2-5.8,23.5-5.02,11.5-11.56,22.33-17.55,33.4-2.52,4.65-5.3,9.16-8.04,13.89,14.05,8.1,27.72,15.98,41.53,23.93,5.61-9.71,11.2-18.88,16.28-28.33,8.47-15.72,19.86-28.6,34.8-38.49,8.84-5.85,15.79-13.71,21.3-22.87ZM137.03,242.62l-.05-1.39c-23.91-13.81-47.83-27.61-71.92-41.53-6.87,11.82-14.24,22.96-16.6,36.89,14.43-2.62,26.88,1.52,38.96,8.81,4.54,2.74,10.84,4.42,16.02,3.83,11.3-1.27,22.4-4.31,33.59-6.62Z\r\n                                            M300.46,106.16c0,16.13,0,32.25,0,48.38,0,1.12.11,2.28-.09,3.37-.6,3.23-2.58,5.19-5.89,5.21-3.31.01-5.32-1.93-5.92-5.17-.22-1.21-.1-2.49-.1-3.74,0-32,0-64.01,0-96.01,0-1.25-.12-2.53.09-3.74.57-3.24,2.57-5.19,5.88-5.2,3.32-.01,5.31,1.94,5.92,5.16.21,1.09.1,2.24.1,3.37,0,16.13,0,32.25,0,48.38Z\r\n                                            M288.47,190.2c0-3-.11-6,.03-9,.17-3.57,2.68-5.97,5.96-5.97,3.27,0,5.86,2.41,5.94,5.98.14,6,.14,12,0,18-.09,3.56-2.69,5.98-5.95,5.97-3.27,0-5.68-2.42-5.98-5.98-.02-.25-.01-.5-.02-.75,0-2.75,0-5.5,0-8.25h.01Z\r\n                                            M60.55,283.19c-3.24.1-6.05-2.54-6.15-5.79-.1-3.26,2.52-6.05,5.79-6.15,3.25-.1,6.05,2.53,6.15,5.79.1,3.24-2.55,6.05-5.79,6.16Z\r\n                                            M84.56,283.19c-3.24.1-6.05-2.54-6.15-5.79-.1-3.26,2.52-6.05,5.79-6.15,3.25-.1,6.05,2.53,6.15,5.79.1,3.24-2.55,6.05-5.79,6.16Z\r\n                                            M54.3,313.2c-3.26-.04-5.94-2.78-5.91-6.04.04-3.27,2.77-5.94,6.03-5.91,3.26.04,5.95,2.78,5.91,6.03-.04,3.25-2.79,5.95-6.03,5.91Z";

        /// <summary>
        /// Path data for the bottling button, passed the same way as the keg-to-tap path when
        /// strong alcohol is enabled.
        /// </summary>
        private const string OpenForBottlingButtonPath = "M22 0C21.476563 0 20.941406 0.183594 20.5625 0.5625C20.183594 0.941406 20 1.476563 20 2L20 5.6875C19.941406 5.882813 19.941406 6.085938 20 6.28125L20 13.34375C19.257813 13.652344 18.3125 14.144531 17.34375 15.125C16.082031 16.398438 15 18.421875 15 21.3125L15 47.09375C15 48.628906 16.277344 49.90625 17.8125 49.90625L32.1875 49.90625C33.722656 49.90625 35 48.628906 35 47.09375L35 21.3125C35 18.46875 33.914063 16.441406 32.65625 15.15625C31.695313 14.171875 30.75 13.695313 30 13.375L30 6.1875C30.027344 6.054688 30.027344 5.914063 30 5.78125L30 2C30 1.476563 29.816406 0.941406 29.4375 0.5625C29.058594 0.183594 28.523438 0 28 0 Z M 22 2L28 2L28 5L22 5 Z M 22 7L28 7L28 14C28.003906 14.425781 28.28125 14.804688 28.6875 14.9375C29.183594 15.101563 30.304688 15.597656 31.25 16.5625C32.195313 17.527344 33 18.957031 33 21.3125L33 47.09375C33 47.558594 32.652344 47.90625 32.1875 47.90625L17.8125 47.90625C17.347656 47.90625 17 47.558594 17 47.09375L17 21.3125C17 18.902344 17.8125 17.449219 18.75 16.5C19.6875 15.550781 20.792969 15.109375 21.3125 14.9375C21.71875 14.804688 21.996094 14.425781 22 14 Z M 19.8125 25C19.335938 25.089844 18.992188 25.511719 19 26L19 42C19 42.550781 19.449219 43 20 43L30 43C30.550781 43 31 42.550781 31 42L31 26C31 25.449219 30.550781 25 30 25L20 25C19.96875 25 19.9375 25 19.90625 25C19.875 25 19.84375 25 19.8125 25 Z M 21 27L29 27L29 30L21 30 Z M 21 32L29 32L29 41L21 41Z";

        /// <summary>
        /// Every subscription and button registration made in the constructor is added here, so
        /// releasing this one object releases them all together.
        /// </summary>
        private readonly CompositeDisposable subscriptions;
        /// <summary>
        /// These services are resolved from ContainerService only on first .Value access, not when
        /// the tracker is built. The constructor itself reads configService.Value, so the config
        /// service must be registered before construction.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        private readonly Lazy<IKegTapAndAmountDbOperations> kegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        private readonly Lazy<IBarcodeHelper> barcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
        private readonly Lazy<IStrongAlcoholOperations> strongAlcoholOperations = new Lazy<IStrongAlcoholOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholOperations>());
        private readonly Lazy<IDraughtBeerOperations> draughtBeerOperations = new Lazy<IDraughtBeerOperations>(() => ContainerService.Instance.Resolve<IDraughtBeerOperations>());
        private readonly Lazy<IOrderSaleDataDbOperations> orderSaleDataDbOperations = new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());
        private readonly Lazy<ILocalReturnVolumeDbOperations> localReturnVolumeOperations = new Lazy<ILocalReturnVolumeDbOperations>(() => ContainerService.Instance.Resolve<ILocalReturnVolumeDbOperations>());
        private readonly Lazy<IWindowsShower> windowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
        private readonly Lazy<Data.Interfaces.Operations.IStrongAlcoholDataOperations> strongAlcoholDataOperations = new Lazy<Data.Interfaces.Operations.IStrongAlcoholDataOperations>(() => ContainerService.Instance.Resolve<Data.Interfaces.Operations.IStrongAlcoholDataOperations>());
        private readonly object syncObject = new object();

        private List<IOrderProductItem> orderProductItemsLastChangedState = new List<IOrderProductItem>();

        private bool showNotificationSaleByTime;
        /// <summary>
        /// Read by BeforeOrderBillChanged, which runs the draught beer recalculation at bill time
        /// only while this holds an IOrderEditScreen.
        /// </summary>
        private IScreen currentScreen;
        private bool isAllowedPartialReturn;
        /// <summary>
        /// Set to true by the OrderStorned subscription in the constructor.
        /// </summary>
        private bool isOrderReturned;

        /// <summary>
        /// One validator instance is kept for the tracker's lifetime and used with
        /// ValidationScenario.NavigatingToPayment before the payment screen opens.
        /// </summary>
        private readonly StrongAlcoholOrderVolumeValidator volumeValidator = new StrongAlcoholOrderVolumeValidator();

        public OrdersTracker()
        {
            // The collection must exist before any Subscribe call below, because each returned
            // subscription is added to it.
            subscriptions = new CompositeDisposable();
            subscriptions.Add(PluginContext.Notifications.OrderChanged.Subscribe(OrderChanged));
            subscriptions.Add(PluginContext.Notifications.ScreenChanged.Subscribe(ScreenChanged));

            // Навигация на экран оплаты
            subscriptions.Add(PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(NavigatingToPaymentScreenChanged));

            // Bill, payment and navigation notifications all run the same marking code fill, but
            // with different flag pairs (see the handlers below).
            subscriptions.Add(PluginContext.Notifications.BeforeOrderBill.Subscribe(BeforeOrderBillChanged));

            // Изменения заказа с ШК
            subscriptions.Add(PluginContext.Notifications.BeforeProceedOrderPayment.Subscribe(BeforeProceedOrderPayment));
            subscriptions.Add(PluginContext.Notifications.RemovalTypeSelected.Subscribe(RemovalTypeSelected));
            subscriptions.Add(PluginContext.Notifications.PartialOrderItemsRemovalTypeSelected.Subscribe(PartialOrderItemsRemovalTypeSelected));

            // Only the flag is changed here; no other work is done on storno.
            subscriptions.Add(PluginContext.Notifications.OrderStorned.Subscribe(x => isOrderReturned = true));
            subscriptions.Add(PluginContext.Notifications.BeforeDeleteOrder.Subscribe(x =>
            {
                // Keeps only product items whose removal type has WriteoffType.None. Because of
                // the ?. chain, an item with no DeletionMethod or no RemovalType yields null,
                // which is not equal to None, so it is left out. For example, with three items
                // where one has None, one has another write-off type and one has no
                // DeletionMethod, only the first is passed on.
                var orderProductItems = x.Item1.Items.OfType<IOrderProductItem>()
                    .Where(y =>
                        y.DeletionMethod?.RemovalType?.WriteoffType == WriteoffType.None).ToList();
                // The filtered list can be empty; it is still passed, together with the order id
                // rather than the order object.
                DoOrderReturn(x.Item1.Id, orderProductItems);
            }));
            subscriptions.Add(PluginContext.Notifications.OrderSplittedByCashRegisters.Subscribe(x =>
            {
                log.Value.Info($"Order: {x.Item1.Id}, number: {x.Item1.Number} is splitted by cash registers");
                // For a split order, the whole order is passed with a null item list, which
                // differs from the delete path that passes an id and an explicit list.
                DoOrderReturn(x.Item1, null);
            }));
            // The config is checked once, here, so whether the button is added depends on the flag
            // at construction time and not on later config changes.
            if (configService.Value.GetConfig().IsUseDraughtBeer)
            {
                subscriptions.Add(PluginContext.Operations.AddButtonToOrderEditScreen(UIResources.ConnectKegToTap, x =>
                {
                    // Item3 of the button callback is the object the keg-to-tap operation works
                    // on; the same item is used for the error popup in the bottling button.
                    draughtBeerOperations.Value.ConnectingKegToTap(x.Item3);
                }, ConnectKegToTapButtonPath));
            }

            if (configService.Value.GetConfig().IsUseStrongAlcohol)
            {
                subscriptions.Add(PluginContext.Operations.AddButtonToOrderEditScreen(UIResources.OpenForBottling, x =>
                {
                    // A failure in the bottling check is logged with all exception messages, shown
                    // to the user as a popup, and then rethrown.
                    try
                    {
                        strongAlcoholOperations.Value.IsAddedProductForBottling(x.Item3);
                    }
                    catch (Exception e)
                    {
                        log.Value.Error($"Error while OpenForBottlingViewModel button: " + e.ExceptionMessages());
                        x.Item3.ShowErrorPopup(e.Message, null);

                        // The rethrow is an OperationCanceledException that carries only the
                        // original message, so the caller receives a cancellation, not the
                        // original exception type.
                        throw new OperationCanceledException(e.Message);
                    }
                }, OpenForBottlingButtonPath));
            }
        }

        /// <summary>
        /// Tuple is (order, user, operation service, view manager); the user is not used here.
        /// </summary>
        private void BeforeOrderBillChanged((IOrder, IUser, IOperationService, IViewManager) x)
        {
            var config = configService.Value.GetConfig();

            if (config.IsUsePackedBeer)
            {
                // At bill time the first flag is false; the second flag is true for packed beer
                // and false for common mark, which is the same pairing used in the other two
                // handlers.
                FillGtinOnOperationsWhichCanBeCancelled(x.Item4, x.Item1, x.Item3, false, true); ;
            }

            if (config.IsUseCommonMark)
            {
                FillGtinOnOperationsWhichCanBeCancelled(x.Item4, x.Item1, x.Item3, false, false);
            }

            // Unlike the navigation handler, this recalculation also requires the order edit
            // screen to be current, so a bill printed from any other screen skips it.
            if (currentScreen is IOrderEditScreen && config.IsUseDraughtBeer && config.UseVersionWithLoadTTK)
            {
                DraughtBeerUpdateExternalDataAndCalculateDiscount(x.Item1, x.Item3, x.Item4);
            }
        }

        /// <summary>
        /// Tuple is (order, view manager, operation service), so the argument order differs from
        /// the bill handler's.
        /// </summary>
        private void BeforeProceedOrderPayment((IOrder, IViewManager, IOperationService) @event)
        {
            var config = configService.Value.GetConfig();

            if (config.IsUsePackedBeer)
            {
                // This is the only handler that passes true as the first flag to
                // FillGtinOnOperationsWhichCanBeCancelled.
                FillGtinOnOperationsWhichCanBeCancelled(@event.Item2, @event.Item1, @event.Item3, true, true);
            }

            if (config.IsUseCommonMark)
            {
                FillGtinOnOperationsWhichCanBeCancelled(@event.Item2, @event.Item1, @event.Item3, true, false);
            }

            // Opened-bottle volume is filled right before payment continues; no sale-time or
            // volume validation is done in this handler.
            if (config.IsUseStrongAlcohol)
            {
                FillStrongAlcoholOpenedOrderVolume(@event.Item1, @event.Item2, @event.Item3);
            }
        }

        /// <summary>
        /// Tuple is (order, point of sale, operation service, view manager, context); only the
        /// order, operation service and view manager are used.
        /// </summary>
        private void NavigatingToPaymentScreenChanged((IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext) @event)
        {
            var config = configService.Value.GetConfig();

            if (config.IsUsePackedBeer)
            {
                FillGtinOnOperationsWhichCanBeCancelled(@event.Item4, @event.Item1, @event.Item3, false, true);
            }

            if (config.IsUseCommonMark)
            {
                FillGtinOnOperationsWhichCanBeCancelled(@event.Item4, @event.Item1, @event.Item3, false, false);
            }

            // No screen check here, so the draught beer recalculation always runs on navigation to
            // payment when both flags are set.
            if (config.IsUseDraughtBeer && config.UseVersionWithLoadTTK)
            {
                DraughtBeerUpdateExternalDataAndCalculateDiscount(@event.Item1, @event.Item3, @event.Item4);
            }

            if (config.IsUseStrongAlcohol)
            {
                // The sale-by-time check runs first and the volume validation second; the current
                // config object is passed to the validator, so it does not load the config again.
                CheckStrongAlcoholSaleByTimeBeforePayment(@event.Item4, @event.Item1);
                volumeValidator.HandleInsufficientVolume(@event.Item1, @event.Item4, ValidationScenario.NavigatingToPayment, config);
            }
        }
    }
}
