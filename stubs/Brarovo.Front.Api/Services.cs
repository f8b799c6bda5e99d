// Stand-in for the host SDK (Brarovo.Front.Api): the host's operation and notification services the plug-in calls.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.DataTransferObjects;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.OperationContexts;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public interface IOperationService
    {
        void AddErrorMessage(string message, string sender, TimeSpan? timeout = null);
        void AddNotificationMessage(string message, string sender, TimeSpan? timeout = null);
        void AddWarningMessage(string message, string sender, TimeSpan? timeout = null);
        IHostTerminalSettings GetHostTerminalSettings();
        ITerminalsGroup GetHostTerminalsGroup();
        IReadOnlyList<ITerminal> GetTerminalsGroupTerminals(ITerminalsGroup terminalsGroup);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
        IProduct TryGetProductById(Guid productId);
        IProduct GetProductById(Guid productId);
        ITerminal TryGetTerminalById(Guid terminalId);
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool excludeDeliveryOrders = false);
        IOrder TryGetOrderById(Guid orderId);
        IOrder GetOrderById(Guid id);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        IProduct GetProductByBarcode(string barcode, bool includeDeleted);
        IReadOnlyList<IProduct> GetActiveProducts();
        void AddEgaisMarkStatusIntoQueue(IReadOnlyList<(string exciseStamp, string fsrarId, ExciseStatus exciseStatus, DateTime date)> data);
        void ExistsEgaisMarkInfo(IReadOnlyList<string> exciseStamps, string fsrarId);
        IUser GetUser(ICredentials credentials);
        ICredentials AuthenticateByPin(string pin);
        ICredentials GetCredentials();
        ICredentials GetDefaultCredentials();
        IUser GetCurrentUser();
        void AddEgaisMarkEventForCocktailsVolume(IReadOnlyCollection<(string actCodeOrMasterBoxExciseStamp, int? volume)> egaisUnsealProductData, string fsrarId, DateTime chequeDate, IUser user, IRestaurantSection section);
        void AddEgaisMarkEventForBeer(IReadOnlyCollection<(Guid productId, decimal? amount)> egaisUnsealProductData, string fsrarId, DateTime openTime, IUser user, IRestaurantSection section);
        CashRegisterStatus GetCashRegisterStatus(ICashRegisterInfo cashRegister, IReadOnlyList<CashRegisterStatusField> statusFields, ICredentials credentials);
        void AddEventToProcessProductDatasIntoClosed(IReadOnlyList<(Guid id, int? volume, string exciseStamp, string ean, decimal amount)> productDatas,
            string fsrarId, DateTime date, IUser user, string cashRegisterNumber, string shift, string chequeNumber);
        byte[] CallExternalOperation(int pluginModuleId, string serviceName, string operationName, byte[] request, ITerminal terminal = null);
        TResponse CallExternalOperation<TRequest, TResponse>(int pluginModuleId, string serviceName, string operationName, TRequest request, ITerminal terminal = null, IReadOnlyCollection<Type> knownTypes = null);
        IDisposable RegisterExternalOperation<TRequest, TResponse>(string serviceName, string operationName,
            Func<(TRequest request, string pluginIdentifier, int moduleId, Guid terminalId), TResponse> callback, IReadOnlyCollection<Type> knownTypes = null);
        IDisposable RegisterExternalOperation(string serviceName, string operationName,
            Func<(byte[] request, string pluginIdentifier, int moduleId, Guid terminalId), byte[]> callback);
        IReserve GetReserveById(Guid reserveId);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null);
        void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback);
        IRemovalType TryGetRemovalTypeById(Guid id);
        ICashRegisterInfo TryGetCashRegisterInfoById(Guid cashRegisterId);
        IPointOfSale TryGetPointOfSaleByCookingPlaceType(ICookingPlaceType cookingPlaceType);
        PastOrder GetPastOrder(Guid orderId);
        IEditSession CreateEditSession();
        void SubmitChanges(IEditSession editSession, ICredentials credentials);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback);
        IDiscountType TryGetDiscountTypeById(Guid id);
        IReadOnlyList<IDiscountType> GetDiscountTypes();
        IReadOnlyCollection<int> GetEgaisProductPackageVolumes(Guid productId);
        IReadOnlyCollection<(Guid productId, int volume)> GetEgaisProductPackageVolumes(string exciseStamp, string fsrarId);
    }

    /// <summary>
    /// The host's operations for its own plug-ins, got from PluginContext.Services.
    /// </summary>
    public interface IOperationServiceInternal
    {
        IReadOnlyCollection<AlcoholMarkingProduct> GetAlcoholMarkingPluginNomenclature();
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<IScreen> ScreenChanged { get; }
        INotification<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen { get; }
        INotification<(IOrder order, IUser user, IOperationService operationService, IViewManager viewManager)> BeforeOrderBill { get; }
        INotification<(Guid orderId, Guid removalTypeId)> RemovalTypeSelected { get; }
        INotification<(Guid orderId, IReadOnlyCollection<(Guid id, decimal amount)> items, Guid removalTypeId)> PartialOrderItemsRemovalTypeSelected { get; }
        INotification<(IOrder order, Guid removalTypeId, IUser user)> OrderStorned { get; }
        INotification<(IOrder order, IUser user, IViewManager viewManager)> BeforeDeleteOrder { get; }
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
