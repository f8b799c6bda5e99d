/*
 * Listens for cash-register session opening and closing notifications from the plugin context and
 * runs marking-related work on each. On opening it may submit OSU documents and then warns about
 * expired certificates. On closing it may submit OSU documents, queues cocktail volume write-offs
 * built from unsent order sale data, may create packed beer EGAIS write-off acts and finally sends
 * unsent excise stamp statuses. Services come from ContainerService, resolved lazily on first use.
 * The subscriptions live until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    /// <summary>
    /// Подписки на события открытия и закрытия кассовой сессии
    /// </summary>
    internal sealed class CafeSessionSubscriptions : IDisposable
    {
        private readonly CompositeDisposable subscriptions;
        /// <summary>
        /// Each Lazy defers the container lookup until its Value is first read, not at
        /// construction; after that the same instance is reused for the life of this object.
        /// </summary>
        private readonly Lazy<IChestnyZnakExchangeManager> chestnyZnakExchangeManager = new Lazy<IChestnyZnakExchangeManager>(() => ContainerService.Instance.Resolve<IChestnyZnakExchangeManager>());
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        private readonly Lazy<IWindowsShower> windowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        private readonly Lazy<CommonNotifications> commonNotifications = new Lazy<CommonNotifications>(() => ContainerService.Instance.Resolve<CommonNotifications>());
        private readonly Lazy<IStrongAlcoholOperations> strongAlcoholOperations = new Lazy<IStrongAlcoholOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholOperations>());
        private readonly Lazy<IOrderSaleDataDbOperations> orderSaleDataOperations = new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());
        private readonly Lazy<ICreationBeerEgaisWriteOffActsManager> creationBeerEgaisWriteOffActsManager = new Lazy<ICreationBeerEgaisWriteOffActsManager>(() => ContainerService.Instance.Resolve<ICreationBeerEgaisWriteOffActsManager>());

        public CafeSessionSubscriptions()
        {
            // Both subscriptions sit in one CompositeDisposable so a single Dispose detaches them
            // together; the handlers use only Item2 of the notification tuple, the view manager,
            // which the handlers below allow to be null.
            subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.CafeSessionOpening.Subscribe(obj => OnCafeSessionOpening(obj.Item2)),
                PluginContext.Notifications.CafeSessionClosing.Subscribe(obj => OnCafeSessionClosing(obj.Item2))
            };
        }

        /// <summary>
        /// Отработка после открытия кассовой сессии
        /// </summary>
        /// <param name="vm">Вьюмодель</param>
        private void OnCafeSessionOpening(Api.UI.IViewManager vm)
        {
            log.Value.Info("Started OnCafeSessionOpening");
            // SubmitDirectOsuDocuments catches its own exceptions, so a failed submission does not
            // stop the certificate notification that follows.
            SubmitDirectOsuDocuments(vm, UIResources.CafeSessionOpeningCreationOsuDocumentPleaseWait);
            NotifiedExpiredCertificates();
        }

        /// <summary>
        /// Отработка после закрытия кассовой сессии
        /// </summary>
        /// <param name="vm">Вьюмодель</param>
        private void OnCafeSessionClosing(Api.UI.IViewManager vm)
        {
            log.Value.Info("Started OnCafeSessionClosing");
            // Steps run in this order. Each of the first three catches its own exceptions, so a
            // failure in one does not skip the rest.
            SubmitDirectOsuDocuments(vm, UIResources.CafeSessionCloseingCreationOsuDocumentPleaseWait);
            CreateCocktailsVolumesWriteOffAct();
            CreatePackedBeerEgaisWriteOffActsOnCageSessionClosing(vm);
            // This call has no try/catch here, so any exception it throws reaches the notification
            // handler.
            strongAlcoholOperations.Value.SendAllUnsentExciseStampsStatusToServer();
        }

        /// <summary>
        /// Создать документы по выводу из оборота (ОСУ)
        /// </summary>
        /// <param name="vm">Вьюмодель</param>
        /// <param name="waitMessage">Сообщение перед созданием ОСУДок</param>
        private void SubmitDirectOsuDocuments(Api.UI.IViewManager vm, string waitMessage)
        {
            try
            {
                // The config is read on every call, so a changed flag applies at the next session
                // event.
                if (!configService.Value.GetConfig().IsUseDirectOsuDocumentSubmission)
                    return;

                // Without a view manager no window can be shown, so the documents are created
                // directly on the current call.
                if (vm is null)
                {
                    chestnyZnakExchangeManager.Value.CreateOsuDocuments();
                }
                else
                {
                    // The method group is bound when the view model is built, so the exchange
                    // manager is resolved here, before the window appears, even though the window
                    // runs the delegate later.
                    windowsShower.Value.Show(
                        new SyncDoActionViewModel(
                            UIResources.DirectOsuDocumentSubmission,
                            UIResources.ErrorWhileOsuDocumentSending,
                            chestnyZnakExchangeManager.Value.CreateOsuDocuments, // К сожалению, при вызове отправки из делегата открытия кассовой сессии
                                                                                 // иногда просходит задержка до 50-60 секунд, поэтому приходится
                                                                                 // как-то задерживать отправку документов, в данном случае - через окно :-(
                            waitMessage));
                }
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileOsuDocumentSending, UIResources.NotificationCommonMarkPluginName);
                log.Value.Error("Error while OnCafeSessionClosing: " + e.ExceptionMessages());
            }
        }

        /// <summary>
        /// Создает акт вывода объемов коктейлей 
        /// </summary>
        private void CreateCocktailsVolumesWriteOffAct()
        {
            try
            {
                // Takes only records not yet sent that carry a positive cocktail volume, newest
                // cheque first, so the section search below tries the most recent orders first.
                var orderSaleData = orderSaleDataOperations.Value
                    .GetAllOrderSaleData()
                    .Where(x => !x.IsSentToServer && x.CocktailsVolume > 0)
                    .OrderByDescending(x => x.ChequeDate)
                    .ToList();

                // With nothing to write off the method returns early and marks nothing as sent.
                if (!orderSaleData.Any())
                    return;

                try
                {
                    // First looks for a section among the orders behind the sale data; if none of
                    // them yields one, it falls back to orders from GetOrders sorted by close
                    // time, newest first.
                    var section = GetRestaurantSection(orderSaleData.Select(x => x.OrderId).ToList());
                    
                    if (section is null)
                    {
                        var orderedOrders = PluginContext.Operations.GetOrders(false, true)
                            .OrderByDescending(x => x.CloseTime)
                            .Select(x => x.Id)
                            .ToList();
                        
                        section = GetRestaurantSection(orderedOrders);
                    }
                    
                    // Returning here leaves every record unsent, so the same data is picked up
                    // again at the next session closing.
                    if (section is null)
                    {
                        PluginContext.Operations.AddErrorMessage(UIResources.CouldNotGetRestaurantSectionToWriteOffCocktailsVolume, UIResources.NotificationStrongAlcoholPluginName);
                        log.Value.Info("Could not get restaurant section to write off cocktails volume!");
                        return;
                    }

                    // Sums volumes per excise stamp, e.g. stamp A with 30 and 20 plus stamp B with
                    // 50 gives (A, 50) and (B, 50); the cast to int? matches the tuple type the
                    // queue method takes.
                    var cocktailsVolumesData = orderSaleData
                        .GroupBy(x => x.ExciseStamp)
                        .Select(x => (exciseStamp: x.Key, cocktailsVolume: (int?)x.Sum(y => y.CocktailsVolume)))
                        .ToList();

                    strongAlcoholOperations.Value.AddCocktailVolumesIntoQueue(cocktailsVolumesData, section, DateTime.Now);
                }
                catch (EgaisDataException ex)
                {
                    // The message lists product names from the whole batch, not only the failed
                    // stamps; Distinct removes repeats, and a product that cannot be found gives a
                    // null name, which string.Join writes as empty.
                    var failedProductsStr = orderSaleData
                        .Select(x => PluginContext.Operations.TryGetProductById(x.ProductId)?.Name)
                        .Distinct();
                    // After the message, records whose stamp is in any of the three exception
                    // lists are removed (a null list matches nothing); the remaining records are
                    // marked sent below, while removed ones stay unsent and are retried next
                    // closing.
                    PluginContext.Operations.AddErrorMessage(
                        string.Format(UIResources.CouldNotWriteOffCocktailsVolumeToServerOnSessionClosing, string.Join(", ", failedProductsStr)),
                        UIResources.NotificationStrongAlcoholPluginName);

                    // Удаляем проблемные марки из списка
                    orderSaleData.RemoveAll(x => ex.ExciseStamps?.Contains(x.ExciseStamp) == true
                                                 || ex.ExciseStampsEmptyVolumes?.Contains(x.ExciseStamp) == true
                                                 || ex.ExciseStampsAlcCodes?.Contains(x.ExciseStamp) == true);

                    // В любом случае нужно вывести, почему не получилось создать акты, чтобы
                    // продавцы попробовали что-то исправить в braratroFront
                    log.Value.Error("Error while creating act of write off volumes OnCafeSessionClosing!");
                    if (ex.ExciseStamps?.Any() == true)
                        log.Value.Error("Excise stamp is not found in braratroFront: " + string.Join(", ", ex.ExciseStamps));
                    if (ex.ExciseStampsEmptyVolumes?.Any() == true)
                        log.Value.Error("Excise stamp volume is 0 in braratroFront: " + string.Join(", ", ex.ExciseStampsEmptyVolumes));
                }
                catch (Exception ex)
                {
                    // Clearing the list means nothing is marked sent, so the whole batch is
                    // retried at the next closing.
                    orderSaleData.Clear();

                    PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileProcessingDataIntoCocktails, UIResources.NotificationStrongAlcoholPluginName);
                    log.Value.Error("Error while OnCafeSessionClosing: " + ex.ExceptionMessages());
                }

                // The list is empty here when it was cleared or every record was removed by the
                // EGAIS error handling.
                if (!orderSaleData.Any())
                    return;

                // Marks records by their own Id, not by excise stamp, so only the records left in
                // the list are excluded from later runs.
                orderSaleDataOperations.Value.SetSentToServerData(orderSaleData.Select(x => x.Id).ToList());
            }
            catch (Exception ex)
            {
                // This outer catch covers reading the sale data and marking it sent, which the
                // inner handlers do not guard.
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileProcessingDataIntoCocktails, UIResources.NotificationStrongAlcoholPluginName);
                log.Value.Error("Fatal error while OnCafeSessionClosing: " + ex.ExceptionMessages());
            }
        }


        /// <summary>
        /// Поиск секции зала для списания объёма коктейлей
        /// </summary>
        /// <param name="orderIds">Список ИД чеков</param>
        private IRestaurantSection GetRestaurantSection(IReadOnlyCollection<Guid> orderIds)
        {
            // Walks the ids in the given order and stops at the first order whose first table has
            // a section; unknown orders and orders without tables are skipped, and an empty list
            // or no match returns null.
            IRestaurantSection section = null;
            foreach (var orderId in orderIds)
            {
                var order = PluginContext.Operations.TryGetOrderById(orderId);
                section = order?.Tables.FirstOrDefault()?.RestaurantSection;
                if (section != null)
                    break;
            }

            return section;
        }

        /// <summary>
        /// Уведомить о просроченных сертификатах
        /// </summary>
        private void NotifiedExpiredCertificates()
        {
            try
            {
                log.Value.Info("Notified expired certificates.");
                // Failures here are only logged and are not shown to the user.
                commonNotifications.Value.NotifiedExpiredCertificates();
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while notified expired certificates.", ex);
            }
        }

        /// <summary>
        /// Создает акты списания пива в упаковке в ЕГАИС
        /// </summary>
        /// <param name="vm">Вьюмодель</param>
        private void CreatePackedBeerEgaisWriteOffActsOnCageSessionClosing(Api.UI.IViewManager vm)
        {
            try
            {
                // Disabled by config means no acts are created and no window is shown.
                if (!configService.Value.GetConfig().IsSendPackedBeerEgaisWriteOffActs)
                    return;

                if (vm is null)
                {
                    // Both paths pass an empty Guid array to the manager.
                    creationBeerEgaisWriteOffActsManager.Value.CreatePackedBeerEgaisWriteOffActs(Array.Empty<Guid>());
                }
                else
                {
                    windowsShower.Value.Show(
                        new SyncDoActionViewModel(
                            UIResources.CreatingPackedBeerEgaisWriteOffActs,
                            UIResources.ErrorWhileCreatingPackedBeerEgaisWriteOffActs,
                            () => creationBeerEgaisWriteOffActsManager.Value.CreatePackedBeerEgaisWriteOffActs(Array.Empty<Guid>()),
                            UIResources.CafeSessionCloseingCreationPackedBeerEgaisWriteOffActs));
                }
            }
            catch (Exception e)
            {
                // The error is shown to the user and logged, and closing continues with sending
                // the excise stamp statuses.
                PluginContext.Operations.AddErrorMessage(UIResources.ErrorWhileCreatingPackedBeerEgaisWriteOffActs, UIResources.NotificationCommonMarkPluginName);
                log.Value.Error("Error while OnCafeSessionClosing: " + e.ExceptionMessages());
            }
        }

        public void Dispose()
        {
            // Disposing detaches both session handlers; later session events no longer reach this
            // instance.
            subscriptions.Dispose();
        }
    }
}
