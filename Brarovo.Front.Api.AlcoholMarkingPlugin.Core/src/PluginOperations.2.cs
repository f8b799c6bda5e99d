/*
 * Adapts the host's plugin operations to the IPluginOperations and IExternalOperationsRegistrar
 * contracts by forwarding every member to PluginContext.Operations. That object is read afresh on
 * each call, so the class keeps no state of its own. Most members pass their arguments and results
 * through unchanged. The exceptions are GetProductByBarcode, which adds a fixed false argument;
 * GetCredentials, which goes to the host's GetDefaultCredentials; and the two registrar methods,
 * which wrap their callbacks in lambdas before handing them to the host.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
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
using Brarovo.Front.Api.OperationContexts;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
	/// <summary>
	/// Both interfaces declare a RegisterExternalOperation pair, and the registrar's pair is
	/// implemented explicitly. On a PluginOperations reference, calls therefore bind to the public
	/// overloads below, and the registrar versions are reached only through an
	/// IExternalOperationsRegistrar reference.
	/// </summary>
	public class PluginOperations : IPluginOperations, IExternalOperationsRegistrar
	{
		/// <summary>
		/// When the timeout is omitted it stays null and is forwarded as null; the same holds for
		/// AddWarningMessage further down.
		/// </summary>
		public void AddErrorMessage(string message, string sender, TimeSpan? timeout = null) => PluginContext.Operations.AddErrorMessage(message, sender, timeout);
		public void AddNotificationMessage(string message, string sender, TimeSpan? timeout = null) => PluginContext.Operations.AddNotificationMessage(message, sender, timeout);
		/// <summary>
		/// GetHostTerminalSettings, GetHostTerminalsGroup and GetTerminalsGroupTerminals all go to
		/// the host, and a group returned by GetHostTerminalsGroup can be passed to
		/// GetTerminalsGroupTerminals to list its terminals.
		/// </summary>
		public IHostTerminalSettings GetHostTerminalSettings() => PluginContext.Operations.GetHostTerminalSettings();
		/// <summary>
		/// The IDisposable returned is whatever the host returns for this registration, passed back
		/// without wrapping.
		/// </summary>
		public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor) => PluginContext.Operations.RegisterChequeTaskProcessor(processor);
		/// <summary>
		/// The defaults match the interface's, both false, so a call with no arguments asks the
		/// host for the same thing whether it goes through IPluginOperations or PluginOperations.
		/// </summary>
		public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool excludeDeliveryOrders = false) => PluginContext.Operations.GetOrders(includeDeleted, excludeDeliveryOrders);
		public IProduct TryGetProductById(Guid productId) => PluginContext.Operations.TryGetProductById(productId);
		public ITerminal TryGetTerminalById(Guid terminalId) => PluginContext.Operations.TryGetTerminalById(terminalId);
		public IOrder TryGetOrderById(Guid orderId) => PluginContext.Operations.TryGetOrderById(orderId);
		public string TryGetOrderExternalDataByKey(IOrder order, string key) => PluginContext.Operations.TryGetOrderExternalDataByKey(order, key);
		/// <summary>
		/// The host method takes a second argument that the plugin interface does not expose, and
		/// it is always passed as false here.
		/// </summary>
		public IProduct GetProductByBarcode(string barcode) => PluginContext.Operations.GetProductByBarcode(barcode, false);
		public IReadOnlyList<IProduct> GetActiveProducts() => PluginContext.Operations.GetActiveProducts();
		public void AddEgaisMarkStatusIntoQueue(IReadOnlyList<(string exciseStamp, string fsrarId, ExciseStatus exciseStatus, DateTime date)> data) => PluginContext.Operations.AddEgaisMarkStatusIntoQueue(data);
		public void ExistsEgaisMarkInfo(IReadOnlyList<string> exciseStamps, string fsrarId) => PluginContext.Operations.ExistsEgaisMarkInfo(exciseStamps, fsrarId);
		public IUser GetUser(ICredentials credentials) => PluginContext.Operations.GetUser(credentials);
		public ICredentials AuthenticateByPin(string pin) => PluginContext.Operations.AuthenticateByPin(pin);
		/// <summary>
		/// Routes to the host's GetDefaultCredentials, so GetCredentials and GetDefaultCredentials
		/// below both return whatever that one host call returns.
		/// </summary>
		public ICredentials GetCredentials() => PluginContext.Operations.GetDefaultCredentials();
		public IUser GetCurrentUser() => PluginContext.Operations.GetCurrentUser();
		public void AddEgaisMarkEventForCocktailsVolume(IReadOnlyCollection<(string actCodeOrMasterBoxExciseStamp, int? volume)> egaisUnsealProductData, string fsrarId, DateTime chequeDate, IUser user, IRestaurantSection section) => PluginContext.Operations.AddEgaisMarkEventForCocktailsVolume(egaisUnsealProductData, fsrarId, chequeDate, user, section);
		public CashRegisterStatus GetCashRegisterStatus(ICashRegisterInfo cashRegister, IReadOnlyList<CashRegisterStatusField> statusFields, ICredentials credentials) => PluginContext.Operations.GetCashRegisterStatus(cashRegister, statusFields, credentials);
		public ICredentials GetDefaultCredentials() => PluginContext.Operations.GetDefaultCredentials();
		/// <summary>
		/// All seven arguments are forwarded in the same order, and nothing is checked here, so
		/// null or empty cash register number, shift or cheque number strings reach the host as
		/// given.
		/// </summary>
		public void AddEventToProcessProductDatasIntoClosed(IReadOnlyList<(Guid id, int? volume, string exciseStamp, string ean, decimal amount)> productDatas, string fsrarId, DateTime date, IUser user, string cashRegisterNumber, string shift, string chequeNumber)
			=> PluginContext.Operations.AddEventToProcessProductDatasIntoClosed(productDatas, fsrarId, date, user, cashRegisterNumber, shift, chequeNumber);
		public void AddWarningMessage(string message, string sender, TimeSpan? timeout = null) => PluginContext.Operations.AddWarningMessage(message, sender, timeout);
		/// <summary>
		/// Raw-bytes variant: the request bytes and the host's response bytes pass through
		/// untouched, and an omitted terminal is forwarded as null.
		/// </summary>
		public byte[] CallExternalOperation(int pluginModuleId, string serviceName, string operationName, byte[] request, ITerminal terminal = null) => PluginContext.Operations.CallExternalOperation(pluginModuleId, serviceName, operationName, request, terminal);
		/// <summary>
		/// Typed variant: TRequest and TResponse are fixed by the caller and handed to the host's
		/// generic method, with terminal and knownTypes forwarded as null when omitted.
		/// </summary>
		public TResponse CallExternalOperation<TRequest, TResponse>(int pluginModuleId, string serviceName, string operationName, TRequest request, ITerminal terminal = null, IReadOnlyCollection<Type> knownTypes = null) => PluginContext.Operations.CallExternalOperation<TRequest, TResponse>(pluginModuleId, serviceName, operationName, request, terminal, knownTypes);
		public ITerminalsGroup GetHostTerminalsGroup() => PluginContext.Operations.GetHostTerminalsGroup();
		/// <summary>
		/// The callback is handed over directly, so it receives the request with pluginIdentifier,
		/// moduleId and terminalId exactly as the host fills them in.
		/// </summary>
		public IDisposable RegisterExternalOperation<TRequest, TResponse>(string serviceName, string operationName, Func<(TRequest request, string pluginIdentifier, int moduleId, Guid terminalId), TResponse> callback, IReadOnlyCollection<Type> knownTypes = null)
			=> PluginContext.Operations.RegisterExternalOperation<TRequest, TResponse>(serviceName, operationName, callback, knownTypes);
		public IDisposable RegisterExternalOperation(string serviceName, string operationName, Func<(byte[] request, string pluginIdentifier, int moduleId, Guid terminalId), byte[]> callback) => PluginContext.Operations.RegisterExternalOperation(serviceName, operationName, callback);
		public IReadOnlyList<ITerminal> GetTerminalsGroupTerminals(ITerminalsGroup terminalsGroup) => PluginContext.Operations.GetTerminalsGroupTerminals(terminalsGroup);
		/// <summary>
		/// Unlike the interface, this signature gives section no default. A call through
		/// IPluginOperations may omit it and sends null, while a call on a PluginOperations
		/// variable must pass it.
		/// </summary>
		public void AddEgaisMarkEventForBeer(IReadOnlyCollection<(Guid productId, decimal? amount)> egaisUnsealProductData, string fsrarId, DateTime openTime, IUser user, IRestaurantSection section) => PluginContext.Operations.AddEgaisMarkEventForBeer(egaisUnsealProductData, fsrarId, openTime, user, section);
		public IReserve GetReserveById(Guid reserveId) => PluginContext.Operations.GetReserveById(reserveId);
		/// <summary>
		/// An omitted iconGeometry is forwarded as null, and the host's IDisposable is returned
		/// unchanged.
		/// </summary>
		public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null) => PluginContext.Operations.AddButtonToOrderEditScreen(caption, callback, iconGeometry);
		public IOrder GetOrderById(Guid id) => PluginContext.Operations.GetOrderById(id);
		public void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback) => PluginContext.Operations.TryEditCurrentOrder(callback);
		public IRemovalType TryGetRemovalTypeById(Guid id) => PluginContext.Operations.TryGetRemovalTypeById(id);
		public ICashRegisterInfo TryGetCashRegisterInfoById(Guid cashRegisterId) => PluginContext.Operations.TryGetCashRegisterInfoById(cashRegisterId);
		public IPointOfSale TryGetPointOfSaleByCookingPlaceType(ICookingPlaceType cookingPlaceType) => PluginContext.Operations.TryGetPointOfSaleByCookingPlaceType(cookingPlaceType);
		public PastOrder GetPastOrder(Guid orderId) => PluginContext.Operations.GetPastOrder(orderId);
		public IEditSession CreateEditSession() => PluginContext.Operations.CreateEditSession();
		public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback) => PluginContext.Operations.AddButtonToPluginsMenu(caption, callback);
		public IDiscountType TryGetDiscountTypeById(Guid id) => PluginContext.Operations.TryGetDiscountTypeById(id);
		public IReadOnlyList<IDiscountType> GetDiscountTypes() => PluginContext.Operations.GetDiscountTypes();
		/// <summary>
		/// The two overloads differ by input. By product id the host returns volumes only; by
		/// excise stamp and FSRAR id it returns pairs of product id and volume.
		/// </summary>
		public IReadOnlyCollection<int> GetEgaisProductPackageVolumes(Guid productId) => PluginContext.Operations.GetEgaisProductPackageVolumes(productId);
		public IReadOnlyCollection<(Guid productId, int volume)> GetEgaisProductPackageVolumes(string exciseStamp, string fsrarId) => PluginContext.Operations.GetEgaisProductPackageVolumes(exciseStamp, fsrarId);
		public IProduct GetProductById(Guid productId) => PluginContext.Operations.GetProductById(productId);
		/// <summary>
		/// The callback is wrapped in a lambda that passes the host's tuple straight through. Tuple
		/// element names take no part in the call, so the four values arrive by position: the slots
		/// the public overload calls pluginIdentifier, moduleId and terminalId land in
		/// userSessionId, timeoutMs and executionId. jsonUnknownTypes goes into the host's
		/// knownTypes position.
		/// </summary>
		IDisposable IExternalOperationsRegistrar.RegisterExternalOperation<TRequest, TResponse>(string serviceName, string operationName, Func<(TRequest request, string userSessionId, int timeoutMs, Guid executionId), TResponse> callback, IReadOnlyCollection<Type> jsonUnknownTypes)
			=> PluginContext.Operations.RegisterExternalOperation<TRequest, TResponse>(serviceName, operationName, x => callback(x), jsonUnknownTypes);
		/// <summary>
		/// This is the byte-array counterpart of the method above; the callback is wrapped the same
		/// way, its four tuple values are matched by position, and the response bytes are returned
		/// to the host unchanged.
		/// </summary>
		IDisposable IExternalOperationsRegistrar.RegisterExternalOperation(string serviceName, string operationName, Func<(byte[] request, string userSessionId, int timeoutMs, Guid executionId), byte[]> callback)
			=> PluginContext.Operations.RegisterExternalOperation(serviceName, operationName, x => callback(x));
	}
}
