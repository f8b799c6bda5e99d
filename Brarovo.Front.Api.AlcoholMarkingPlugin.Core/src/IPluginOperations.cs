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
	/// Операции, необходимые плагину.
	/// Контейнер использует этот интерфейс для инжектирования областей видимости операций.
	/// </summary>
	public interface IPluginOperations
	{
		/// <summary>
		/// Показать сообщение об ошибке
		/// </summary>
		void AddErrorMessage(string message, string sender, TimeSpan? timeout = null);
		/// <summary>
		/// Показать информационное сообщение
		/// </summary>
		void AddNotificationMessage(string message, string sender, TimeSpan? timeout = null);
		/// <summary>
		/// Shows a warning message. Its parameters match the error and notification message
		/// methods.
		/// </summary>
		void AddWarningMessage(string message, string sender, TimeSpan? timeout = null);

		/// <summary>
		/// The terminal and terminal-group lookups go to the host. GetTerminalsGroupTerminals takes
		/// a group, for example the one returned by GetHostTerminalsGroup.
		/// </summary>
		IHostTerminalSettings GetHostTerminalSettings();
		ITerminalsGroup GetHostTerminalsGroup();
		IReadOnlyList<ITerminal> GetTerminalsGroupTerminals(ITerminalsGroup terminalsGroup);

		/// <summary>
		/// Keep the returned IDisposable for the whole time the processor should receive cheque
		/// tasks.
		/// </summary>
		IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);

		/// <summary>
		/// Получить артиклы из внутрифронтовского хранилища данных.
		/// </summary>
		/// <param name="productId">Id артикла</param>
		/// <returns>Свойства артикла из внутрифронтовского хранилища данных по заданному id или null, если артикл не найден.</returns>
		IProduct TryGetProductById(Guid productId);

		/// <summary>
		/// Follows the Try naming of the other lookups. Handle a missing terminal on the caller's
		/// side.
		/// </summary>
		ITerminal TryGetTerminalById(Guid terminalId);

		/// <summary>
		/// Получить активные (НЕ в журнале заказов) заказы из внутрифронтовского хранилища данных.
		/// </summary>
		/// <param name="includeDeleted">Включить в результат удаленные заказы.</param>
		/// <param name="excludeDeliveryOrders">Исключить заказы доставки.</param>
		/// <returns>Коллекция заказов из внутрифронтовского хранилища данных</returns>
		IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool excludeDeliveryOrders = false);

		/// <summary>
		/// Получить активные (НЕ в журнале заказов) заказы из внутрифронтовского хранилища данных.
		/// </summary>
		/// <param name="orderId">Id заказа.</param>
		/// <returns>Заказ с заданным id в случае его существования, в противном случае null.</returns>
		IOrder TryGetOrderById(Guid orderId);

		/// <summary>
		/// Получение пользовательских данных, приявязанных к заказу, по заданному ключу.
		/// </summary>
		/// <param name="order">Заказ, для которого необходимо найти данные.</param>
		/// <param name="key">Ключ данных.</param>
		/// <returns>Строку в случае успешного нахождения данных, в противном случае - null.</returns>
		string TryGetOrderExternalDataByKey(IOrder order, string key);

		/// <summary>
		/// Получить артикл по штрихкоду.
		/// </summary>
		/// <param name="barcode">Штрихкод артикла.</param>
		/// <returns>Артикл.</returns>
		IProduct GetProductByBarcode(string barcode);

		/// <summary>
		/// Получить активные артиклы.
		/// </summary>
		/// <returns>Коллекция активных артиклов.</returns>
		IReadOnlyList<IProduct> GetActiveProducts();

		/// <summary>
		/// Queues stamp statuses together with the FSRAR id and date. An empty list still
		/// goes to the host unchanged.
		/// </summary>
		void AddEgaisMarkStatusIntoQueue(IReadOnlyList<(string exciseStamp, string fsrarId, ExciseStatus exciseStatus, DateTime date)> data);

		/// <summary>
		/// Вызывает проверку существования готовых событий для этих экцизных марок и для клиента RMS.
		/// Если такие события есть, то клиенту RMS посылается соотвествующее уведомление
		/// </summary>
		void ExistsEgaisMarkInfo(IReadOnlyList<string> exciseStamps, string fsrarId);

		/// <summary>
		/// Получить пользователя по учетным данным.
		/// </summary>
		/// <param name="credentials">Учетные данные.</param>
		/// <returns>В случае успешной аутентификации объект пользователя, в противном случае - null.</returns>
		IUser GetUser(ICredentials credentials);

		/// <summary>
		/// Выполнить аутентификацию по ПИН-коду пользователя.
		/// </summary>
		/// <param name="pin">ПИН-код пользователя.</param>
		/// <returns>В случае успешной аутентификации объект учетных данных, в противном случае - null.</returns>
		ICredentials AuthenticateByPin(string pin);

		/// <summary>
		/// Получить учетные данные пользователя фронта.
		/// </summary>
		/// <returns>Объект учетных данных. Null, если данные недоступны.</returns>
		ICredentials GetCredentials();

		/// <summary>
		/// Получить объект текущего пользователя.
		/// </summary>
		/// <returns>Текущий пользователь</returns>
		IUser GetCurrentUser();

		/// <summary>
		/// Each item pairs an act code or master-box stamp with a volume that may be null.
		/// </summary>
		void AddEgaisMarkEventForCocktailsVolume(IReadOnlyCollection<(string actCodeOrMasterBoxExciseStamp, int? volume)> egaisUnsealProductData, string fsrarId, DateTime chequeDate, IUser user, IRestaurantSection section);

		/// <summary>
		/// For beer, the input pairs a product id with an amount that may be null, and the event is
		/// tied to an open time instead of a cheque date.
		/// </summary>
		void AddEgaisMarkEventForBeer(IReadOnlyCollection<(Guid productId, decimal? amount)> egaisUnsealProductData, string fsrarId, DateTime openTime, IUser user, IRestaurantSection section = null);

		/// <summary>
		/// Only the requested statusFields are asked for, using the credentials passed in.
		/// </summary>
		CashRegisterStatus GetCashRegisterStatus(ICashRegisterInfo cashRegister, IReadOnlyList<CashRegisterStatusField> statusFields, ICredentials credentials);

		/// <summary>
		/// Returns the same data as GetCredentials, because the implementation calls the same host
		/// method for both.
		/// </summary>
		ICredentials GetDefaultCredentials();

		/// <summary>
		/// Every product item carries its own id, volume, code, stamp and amount. The cheque
		/// details are shared by the whole batch.
		/// </summary>
		void AddEventToProcessProductDatasIntoClosed(IReadOnlyList<(Guid id, int? volume, string exciseStamp, string ean, decimal amount)> productDatas,
			string fsrarId, DateTime date, IUser user, string cashRegisterNumber, string shift, string chequeNumber);

		/// <summary>
		/// With the default null terminal, the terminal choice is left to the host.
		/// </summary>
		byte[] CallExternalOperation(int pluginModuleId, string serviceName, string operationName, byte[] request, ITerminal terminal = null);
		/// <summary>
		/// Set knownTypes when the request or response holds derived types the host has to
		/// serialize.
		/// </summary>
		TResponse CallExternalOperation<TRequest, TResponse>(int pluginModuleId, string serviceName, string operationName, TRequest request, ITerminal terminal = null, IReadOnlyCollection<Type> knownTypes = null);

		/// <summary>
		/// The callback receives the caller's plugin identifier, module id and terminal id along
		/// with the request. Dispose the result to unregister.
		/// </summary>
		IDisposable RegisterExternalOperation<TRequest, TResponse>(
			string serviceName,
			string operationName,
			Func<(TRequest request, string pluginIdentifier, int moduleId, Guid terminalId), TResponse> callback,
			IReadOnlyCollection<Type> knownTypes = null);

		/// <summary>
		/// Raw-byte variant. The callback handles the serialization of the request and the response
		/// itself.
		/// </summary>
		IDisposable RegisterExternalOperation(
			string serviceName,
			string operationName,
			Func<(byte[] request, string pluginIdentifier, int moduleId, Guid terminalId), byte[]> callback);

		/// <summary>
		/// Получить резерв по его id.
		/// </summary>
		IReserve GetReserveById(Guid reserveId);

		/// <summary>
		/// Добавить кнопку в экран редактирования заказа. Кнопка будет добавлена после кнопки "Печать пречека".
		/// </summary>
		/// <param name="caption">Надпись на кнопке</param>
		/// <param name="callback">Колбэк</param>
		/// <param name="iconGeometry">Геометрия иконки</param>
		IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null);

		/// <summary>
		/// Unlike TryGetOrderById, there is no Try prefix, so do not rely on a null result when the
		/// order is not found.
		/// </summary>
		IOrder GetOrderById(Guid id);

		/// <summary>
		/// Пытается отредактировать открытый в корзине заказ
		/// </summary>
		/// <param name="callback">Действие для редактирования. В нее приходит отредактируемый заказ</param>
		void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback);

		/// <summary>
		/// Try lookups by id. They follow the null-when-missing pattern of TryGetProductById.
		/// </summary>
		IRemovalType TryGetRemovalTypeById(Guid id);
		ICashRegisterInfo TryGetCashRegisterInfoById(Guid cashRegisterId);

		/// <summary>
		/// Получить точку продаж по типу кухонного цеха
		/// </summary>
		/// <param name="cookingPlaceType">Тип кухонного цеха.</param>
		/// <returns>Точка продаж для заданного типа кухонного цеха в случае её существования, в противном случае null.</returns>
		IPointOfSale TryGetPointOfSaleByCookingPlaceType(ICookingPlaceType cookingPlaceType);

		/// <summary>
		/// Returns a past order, as opposed to the active orders returned by GetOrders.
		/// </summary>
		PastOrder GetPastOrder(Guid orderId);

		/// <summary>
		/// Создает новую сессию для редактирования заказов
		/// </summary>
		IEditSession CreateEditSession();

		/// <summary>
		/// Добавление кнопки в меню "Плагины" на кассовом терминале.
		/// </summary>
		/// <param name="caption">Надпись на кнопке</param>
		/// <param name="callback">Колбэк</param>
		IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback);

		/// <summary>
		/// Discount types: a single one by id with a Try lookup, or the full list.
		/// </summary>
		IDiscountType TryGetDiscountTypeById(Guid id);
		IReadOnlyList<IDiscountType> GetDiscountTypes();
		/// <summary>
		/// Package volumes for a single product. Compare the overload below that goes by stamp.
		/// </summary>
		IReadOnlyCollection<int> GetEgaisProductPackageVolumes(Guid productId);
		IReadOnlyCollection<(Guid productId, int volume)> GetEgaisProductPackageVolumes(string exciseStamp, string fsrarId);
		/// <summary>
		/// GetProductById, unlike TryGetProductById, carries no Try prefix.
		/// </summary>
		IProduct GetProductById(Guid productId);
	}
}
