/*
 * Implements the plugin's operations interface and the external-operations registrar by forwarding
 * every call, with its arguments unchanged, to PluginContext.Operations and returning the host's
 * result as it is. The class has no fields, so validation, state and error handling all belong to
 * the host, and a call fails or returns null exactly when the host call does. The context is read
 * again at each call rather than captured when the object is built.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Store;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public class PluginOperations : IPluginOperations, IExternalOperationsRegistrar
    {
        /// <summary>
        /// A null timeout is passed on as null, leaving the display time to the host; the
        /// notification and warning variants below behave the same.
        /// </summary>
        public void AddErrorMessage(string message, string sender, TimeSpan? timeout = null)
        {
            PluginContext.Operations.AddErrorMessage(message, sender, timeout);
        }

        public void AddNotificationMessage(string message, string sender, TimeSpan? timeout = null)
        {
            PluginContext.Operations.AddNotificationMessage(message, sender, timeout);
        }

        public IHostTerminalSettings GetHostTerminalSettings()
        {
            return PluginContext.Operations.GetHostTerminalSettings();
        }

        /// <summary>
        /// This class keeps no copy of the returned IDisposable, so the caller owns it and is the
        /// only one able to dispose it; the same holds for every Register and AddButton method
        /// here.
        /// </summary>
        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            return PluginContext.Operations.RegisterChequeTaskProcessor(processor);
        }

        /// <summary>
        /// Both flags default to false, so a plain call asks for orders without deleted ones and
        /// with delivery orders included.
        /// </summary>
        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool excludeDeliveryOrders = false)
        {
            return PluginContext.Operations.GetOrders(includeDeleted, excludeDeliveryOrders);
        }

        /// <summary>
        /// Whatever the host's TryGetProductById returns comes back unchanged; no null check or
        /// fallback is added here.
        /// </summary>
        public IProduct TryGetProductById(Guid productId)
        {
            return PluginContext.Operations.TryGetProductById(productId);
        }

        public ITerminal TryGetTerminalById(Guid terminalId)
        {
            return PluginContext.Operations.TryGetTerminalById(terminalId);
        }

        public IOrder TryGetOrderById(Guid orderId)
        {
            return PluginContext.Operations.TryGetOrderById(orderId);
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            return PluginContext.Operations.TryGetOrderExternalDataByKey(order, key);
        }

        public IProduct GetProductByBarcode(string barcode)
        {
            return PluginContext.Operations.GetProductByBarcode(barcode);
        }

        public IReadOnlyList<IProduct> GetActiveProducts()
        {
            return PluginContext.Operations.GetActiveProducts();
        }

        /// <summary>
        /// The whole list goes to the host as one batch; no item is checked, filtered or copied
        /// here.
        /// </summary>
        public void AddEgaisMarkStatusIntoQueue(IReadOnlyList<(string ExciseStamp, string FsrarId, ExciseStatus Status, DateTime VoidedTime)> data)
        {
            PluginContext.Operations.AddEgaisMarkStatusIntoQueue(data);
        }

        /// <summary>
        /// Nothing is returned; any result of the check exists only inside the host call.
        /// </summary>
        public void ExistsEgaisMarkInfo(IReadOnlyList<string> exciseStamps, string fsrarId)
        {
            PluginContext.Operations.ExistsEgaisMarkInfo(exciseStamps, fsrarId);
        }

        public IUser GetUser(ICredentials credentials)
        {
            return PluginContext.Operations.GetUser(credentials);
        }

        /// <summary>
        /// The PIN string reaches the host untouched, with no trimming or empty check here.
        /// </summary>
        public ICredentials AuthenticateByPin(string pin)
        {
            return PluginContext.Operations.AuthenticateByPin(pin);
        }

        /// <summary>
        /// This calls the host's GetDefaultCredentials, the same call as GetDefaultCredentials
        /// below, so both methods give the same result.
        /// </summary>
        public ICredentials GetCredentials()
        {
            return PluginContext.Operations.GetDefaultCredentials();
        }

        public IUser GetCurrentUser()
        {
            return PluginContext.Operations.GetCurrentUser();
        }

        /// <summary>
        /// Volume is nullable per excise stamp, and null volumes are passed through for the host to
        /// handle.
        /// </summary>
        public void AddEgaisMarkEventForCocktailsVolume(IReadOnlyCollection<(string ExciseStamp, int? Volume)> egaisUnsealProductData, string fsrarId, DateTime chequeDate, IUser user, IRestaurantSection section)
        {
            PluginContext.Operations.AddEgaisMarkEventForCocktailsVolume(egaisUnsealProductData, fsrarId, chequeDate, user, section);
        }

        public CashRegisterStatus GetCashRegisterStatus(ICashRegisterInfo cashRegister, IReadOnlyList<CashRegisterStatusField> statusFields, ICredentials credentials)
        {
            return PluginContext.Operations.GetCashRegisterStatus(cashRegister, statusFields, credentials);
        }

        public ICredentials GetDefaultCredentials()
        {
            return PluginContext.Operations.GetDefaultCredentials();
        }

        /// <summary>
        /// All seven arguments are forwarded in the same order, and each product tuple reaches the
        /// host just as the caller built it.
        /// </summary>
        public void AddEventToProcessProductDatasIntoClosed(IReadOnlyList<(Guid ProductId, int? Size, string ExciseStamp, string DdtUuid, decimal DdtCount)> productDatas, string fsrarId, DateTime date, IUser user, string cashRegisterNumber, string shift, string chequeNumber)
        {
            PluginContext.Operations.AddEventToProcessProductDatasIntoClosed(productDatas, fsrarId, date, user, cashRegisterNumber, shift, chequeNumber);
        }

        public void AddWarningMessage(string message, string sender, TimeSpan? timeout = null)
        {
            PluginContext.Operations.AddWarningMessage(message, sender, timeout);
        }

        /// <summary>
        /// Raw overload: the request and response bytes pass through without any serialization
        /// here, and terminal defaults to null.
        /// </summary>
        public byte[] CallExternalOperation(int pluginModuleId, string serviceName, string operationName, byte[] request, ITerminal terminal = null)
        {
            return PluginContext.Operations.CallExternalOperation(pluginModuleId, serviceName, operationName, request, terminal);
        }

        /// <summary>
        /// Generic overload that forwards TRequest, TResponse and the optional knownTypes
        /// collection unchanged; knownTypes defaults to null.
        /// </summary>
        public TResponse CallExternalOperation<TRequest, TResponse>(int pluginModuleId, string serviceName, string operationName, TRequest request, ITerminal terminal = null, IReadOnlyCollection<Type> knownTypes = null)
        {
            return PluginContext.Operations.CallExternalOperation<TRequest, TResponse>(pluginModuleId, serviceName, operationName, request, terminal, knownTypes);
        }

        public ITerminalsGroup GetHostTerminalsGroup()
        {
            return PluginContext.Operations.GetHostTerminalsGroup();
        }

        /// <summary>
        /// The host invokes the callback, never this class; it gets the request together with the
        /// calling service name, module id and terminal session id, and its TResponse is the reply.
        /// </summary>
        public IDisposable RegisterExternalOperation<TRequest, TResponse>(
            string serviceName,
            string operationName,
            Func<(TRequest request, string sourceService, int pluginModuleId, Guid terminalSessionId), TResponse> callback,
            IReadOnlyCollection<Type> knownTypes = null
            )
        {
            return PluginContext.Operations.RegisterExternalOperation(serviceName, operationName, callback
                , knownTypes
            );
        }

        /// <summary>
        /// Byte-array counterpart of the generic registration above, without a knownTypes
        /// parameter.
        /// </summary>
        public IDisposable RegisterExternalOperation(string serviceName, string operationName, Func<(byte[] request, string sourceService, int pluginModuleId, Guid terminalSessionId), byte[]> callback)
        {
            return PluginContext.Operations.RegisterExternalOperation(serviceName, operationName, callback);
        }

        public IReadOnlyList<ITerminal> GetTerminalsGroupTerminals(ITerminalsGroup terminalsGroup)
        {
            return PluginContext.Operations.GetTerminalsGroupTerminals(terminalsGroup);
        }

        /// <summary>
        /// Unlike the cocktail method, entries are keyed by product id with a decimal volume rather
        /// than by excise stamp with an int volume, and the date argument is named openTime.
        /// </summary>
        public void AddEgaisMarkEventForBeer(IReadOnlyCollection<(Guid ProductId, decimal? Volume)> egaisUnsealProductData, string fsrarId, DateTime openTime, IUser user, IRestaurantSection section)
        {
            PluginContext.Operations.AddEgaisMarkEventForBeer(egaisUnsealProductData, fsrarId, openTime, user, section);
        }

        public IReserve GetReserveById(Guid reserveId)
        {
            return PluginContext.Operations.GetReserveById(reserveId);
        }

        /// <summary>
        /// iconGeometry is optional and defaults to null; the callback gets the current order
        /// together with the operation service and view manager.
        /// </summary>
        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder CurrentOrder, IOperationService OperationService, IViewManager ViewManager)> callback, string iconGeometry = null)
        {
            return PluginContext.Operations.AddButtonToOrderEditScreen(caption, callback, iconGeometry);
        }

        public IOrder GetOrderById(Guid id)
        {
            return PluginContext.Operations.GetOrderById(id);
        }

        /// <summary>
        /// Only the callback is handed over; whether and when it runs depends on the host.
        /// </summary>
        public void TryEditCurrentOrder(Action<(IOrder CurrentOrder, IOperationService OperationService, IViewManager ViewManager)> callback)
        {
            PluginContext.Operations.TryEditCurrentOrder(callback);
        }

        public IRemovalType TryGetRemovalTypeById(Guid id)
        {
            return PluginContext.Operations.TryGetRemovalTypeById(id);
        }

        public ICashRegisterInfo TryGetCashRegisterInfoById(Guid cashRegisterId)
        {
            return PluginContext.Operations.TryGetCashRegisterInfoById(cashRegisterId);
        }

        public IPointOfSale TryGetPointOfSaleByCookingPlaceType(ICookingPlaceType cookingPlaceType)
        {
            return PluginContext.Operations.TryGetPointOfSaleByCookingPlaceType(cookingPlaceType);
        }

        public PastOrder GetPastOrder(Guid orderId)
        {
            return PluginContext.Operations.GetPastOrder(orderId);
        }

        public IEditSession CreateEditSession()
        {
            return PluginContext.Operations.CreateEditSession();
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager ViewManager, IReceiptPrinter ReceiptPrinters)> callback)
        {
            return PluginContext.Operations.AddButtonToPluginsMenu(caption, callback);
        }

        public IDiscountType TryGetDiscountTypeById(Guid id)
        {
            return PluginContext.Operations.TryGetDiscountTypeById(id);
        }

        public IReadOnlyList<IDiscountType> GetDiscountTypes()
        {
            return PluginContext.Operations.GetDiscountTypes();
        }

        /// <summary>
        /// Keyed by product id, this returns bare volumes, while the overload below, keyed by
        /// excise stamp and fsrarId, returns product and volume pairs.
        /// </summary>
        public IReadOnlyCollection<int> GetEgaisProductPackageVolumes(Guid productId)
        {
            return PluginContext.Operations.GetEgaisProductPackageVolumes(productId);
        }

        public IReadOnlyCollection<(Guid productId, int volume)> GetEgaisProductPackageVolumes(string exciseStamp, string fsrarId)
        {
            return PluginContext.Operations.GetEgaisProductPackageVolumes(exciseStamp, fsrarId);
        }

        /// <summary>
        /// GetProductById and TryGetProductById forward to the host methods of the same names, so
        /// any difference for an unknown id comes from the host.
        /// </summary>
        public IProduct GetProductById(Guid productId)
        {
            return PluginContext.Operations.GetProductById(productId);
        }
    }
}
