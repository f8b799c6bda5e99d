// Part of the host stand-in (Brarovo.Front.Api): one terminal — the host program's data, the operation service and context it gives plug-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.DataTransferObjects;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Host
{
    /// <summary>
    /// A terminal of the host. The host program fills the catalogue lists (before StartPlugin),
    /// starts the plug-in, and then does what a cashier does through the methods of
    /// TerminalHost.Orders.cs; what the plug-in does back is in Messages, EgaisCalls,
    /// ViewManager.Popups and Log.
    /// </summary>
    public sealed partial class TerminalHost : IOperationService, IOperationServiceInternal, IIntegrationService, IServiceProvider
    {
        private readonly object sync = new object();
        private readonly List<HostRecord> messages = new List<HostRecord>();
        private readonly List<HostRecord> egaisCalls = new List<HostRecord>();
        private readonly List<(string Caption, Action<(IViewManager, IReceiptPrinter)> Callback)> pluginMenuButtons = new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();
        private readonly List<(string Caption, Action<(IOrder, IOperationService, IViewManager)> Callback)> orderEditScreenButtons = new List<(string, Action<(IOrder, IOperationService, IViewManager)>)>();
        private readonly List<IChequeTaskProcessor> chequeTaskProcessors = new List<IChequeTaskProcessor>();

        public TerminalHost(Terminal terminal, TerminalsGroup group, string dataFolder, string configsFolder, HostLog log = null)
        {
            Terminal = terminal;
            Group = group;
            DataFolder = dataFolder;
            ConfigsFolder = configsFolder;
            Log = log ?? new HostLog();
            Notifications = new HostNotifications(Log);
        }

        public Terminal Terminal { get; }
        public TerminalsGroup Group { get; }
        public bool IsMainTerminal => Group.MainTerminal.Id == Terminal.Id;
        public string DataFolder { get; }
        public string ConfigsFolder { get; }
        public string ApplicationVersion { get; set; } = "9.5.0.0";
        public HostLog Log { get; }
        public HostNotifications Notifications { get; }
        public HostViewManager ViewManager { get; } = new HostViewManager();

        public List<User> Users { get; } = new List<User>();
        /// <summary>The terminal's own user (GetDefaultCredentials); the first of Users when not set.</summary>
        public User DefaultUser { get; set; }
        /// <summary>The cashier logged in (Login), if any.</summary>
        public User CurrentUser { get; private set; }
        public List<Product> Products { get; } = new List<Product>();
        /// <summary>The office's alcohol-marking nomenclature (IOperationServiceInternal).</summary>
        public List<AlcoholMarkingProduct> Nomenclature { get; } = new List<AlcoholMarkingProduct>();
        public List<DiscountType> DiscountTypes { get; } = new List<DiscountType>();
        public List<RemovalType> RemovalTypes { get; } = new List<RemovalType>();
        public List<CashRegister> CashRegisters { get; } = new List<CashRegister>();
        public List<PointOfSale> PointsOfSale { get; } = new List<PointOfSale>();
        /// <summary>The halls and their tables (an order on a table is in the table's section).</summary>
        public List<RestaurantSection> RestaurantSections { get; } = new List<RestaurantSection>();
        public List<Reserve> Reserves { get; } = new List<Reserve>();
        public List<EgaisMark> EgaisMarks { get; } = new List<EgaisMark>();

        /// <summary>AddErrorMessage / AddNotificationMessage / AddWarningMessage: Kind Error, Notification or Warning, Title the sender.</summary>
        public IReadOnlyList<HostRecord> Messages => Copy(messages);
        /// <summary>The EGAIS queue calls and checks: Kind the member's name, Title the FSRAR id, Data the data passed.</summary>
        public IReadOnlyList<HostRecord> EgaisCalls => Copy(egaisCalls);
        public IReadOnlyList<string> PluginMenuButtons => Copy(pluginMenuButtons).Select(b => b.Caption).ToList();
        public IReadOnlyList<string> OrderEditScreenButtons => Copy(orderEditScreenButtons).Select(b => b.Caption).ToList();
        public IReadOnlyList<IChequeTaskProcessor> ChequeTaskProcessors => Copy(chequeTaskProcessors);

        public IFrontPlugin Plugin { get; private set; }
        /// <summary>The loaded plug-in's name and licence module, passed to the external operations it calls.</summary>
        public string PluginIdentifier { get; private set; }
        public int PluginModuleId { get; private set; }

        /// <summary>
        /// Fills PluginContext with this terminal and creates the plug-in as the host does.
        /// </summary>
        public T StartPlugin<T>() where T : IFrontPlugin, new()
        {
            PluginIdentifier = typeof(T).Assembly.GetName().Name;
            PluginModuleId = typeof(T).GetCustomAttribute<PluginLicenseModuleIdAttribute>()?.ModuleId ?? 0;
            PluginContext.Operations = this;
            PluginContext.Notifications = Notifications;
            PluginContext.Log = Log;
            PluginContext.Integration = this;
            PluginContext.Services = this;
            var plugin = new T();
            Plugin = plugin;
            return plugin;
        }

        public void StopPlugin()
        {
            Plugin?.Dispose();
            Plugin = null;
        }

        public void Login(string pin) => CurrentUser = ((Credentials)AuthenticateByPin(pin)).User;

        public void Logout() => CurrentUser = null;

        public void PressPluginMenuButton(string caption) => Op(() => Button(pluginMenuButtons, caption)((ViewManager, ReceiptPrinter)));

        /// <summary>Presses a button of the order edit screen for the order open on it.</summary>
        public void PressOrderEditScreenButton(string caption) => TryEditCurrentOrder(x => Button(orderEditScreenButtons, caption)(x));

        #region IOperationService: terminals, users, messages

        public IHostTerminalSettings GetHostTerminalSettings() => new TerminalSettings { Id = Terminal.Id, IsMainTerminal = IsMainTerminal };

        public ITerminalsGroup GetHostTerminalsGroup() => Group;

        public IReadOnlyList<ITerminal> GetTerminalsGroupTerminals(ITerminalsGroup terminalsGroup) =>
            terminalsGroup?.Id == Group.Id ? Group.Terminals.ToList() : new List<Terminal>();

        public ITerminal TryGetTerminalById(Guid terminalId) => Group.Terminals.FirstOrDefault(t => t.Id == terminalId);

        public ICredentials AuthenticateByPin(string pin) =>
            new Credentials(Users.FirstOrDefault(u => u.Pin == pin) ?? throw new AuthenticationException("No user has this pin."));

        public ICredentials GetCredentials() => new Credentials(ActingUser);

        public ICredentials GetDefaultCredentials() => new Credentials(DefaultUser ?? Users.FirstOrDefault() ?? throw new AuthenticationException("The terminal has no user."));

        public IUser GetUser(ICredentials credentials) => (credentials as Credentials)?.User ?? throw new AuthenticationException("Unknown credentials.");

        public IUser GetCurrentUser() => CurrentUser;

        internal User ActingUser => CurrentUser ?? DefaultUser ?? Users.FirstOrDefault() ?? throw new AuthenticationException("The terminal has no user.");

        public void AddErrorMessage(string message, string sender, TimeSpan? timeout = null) => Add(messages, new HostRecord("Error", sender, message));

        public void AddNotificationMessage(string message, string sender, TimeSpan? timeout = null) => Add(messages, new HostRecord("Notification", sender, message));

        public void AddWarningMessage(string message, string sender, TimeSpan? timeout = null) => Add(messages, new HostRecord("Warning", sender, message));

        #endregion

        #region IOperationService: catalogue

        public IProduct TryGetProductById(Guid productId) => Products.FirstOrDefault(p => p.Id == productId);

        public IProduct GetProductById(Guid productId) => TryGetProductById(productId) ?? throw new EntityNotFoundException($"Product {productId} not found.");

        public IProduct GetProductByBarcode(string barcode, bool includeDeleted) =>
            Products.FirstOrDefault(p => (includeDeleted || !p.IsDeleted) && p.Barcodes.Contains(barcode));

        public IReadOnlyList<IProduct> GetActiveProducts() => Products.Where(p => !p.IsDeleted).ToList();

        public IReadOnlyCollection<AlcoholMarkingProduct> GetAlcoholMarkingPluginNomenclature() => Nomenclature.ToList();

        public IDiscountType TryGetDiscountTypeById(Guid id) => DiscountTypes.FirstOrDefault(d => d.Id == id);

        public IReadOnlyList<IDiscountType> GetDiscountTypes() => DiscountTypes.ToList();

        public IRemovalType TryGetRemovalTypeById(Guid id) => RemovalTypes.FirstOrDefault(r => r.Id == id);

        public IReserve GetReserveById(Guid reserveId) => Reserves.FirstOrDefault(r => r.Id == reserveId) ?? throw new EntityNotFoundException($"Reserve {reserveId} not found.");

        public ICashRegisterInfo TryGetCashRegisterInfoById(Guid cashRegisterId) => CashRegisters.FirstOrDefault(r => r.Id == cashRegisterId);

        public IPointOfSale TryGetPointOfSaleByCookingPlaceType(ICookingPlaceType cookingPlaceType) =>
            PointsOfSale.FirstOrDefault(p => cookingPlaceType != null && p.CookingPlaceTypes.Any(c => c.Id == cookingPlaceType.Id));

        /// <summary>Only the fields asked for are filled; a failing register does not answer.</summary>
        public CashRegisterStatus GetCashRegisterStatus(ICashRegisterInfo cashRegister, IReadOnlyList<CashRegisterStatusField> statusFields, ICredentials credentials)
        {
            GetUser(credentials);
            var register = CashRegisters.FirstOrDefault(r => r.Id == cashRegister?.Id) ?? throw new EntityNotFoundException($"Cash register {cashRegister?.Id} not found.");
            if (register.IsFailing)
                throw new AgentOperationFailedException($"Fiscal register {register.Name} does not answer.");
            bool Asked(CashRegisterStatusField field) => statusFields.Contains(field);
            return new CashRegisterStatus(Asked(CashRegisterStatusField.OfdDocumentNumber) ? register.ChequeNumber : 0,
                Asked(CashRegisterStatusField.SessionNumber) ? register.SessionNumber : 0,
                Asked(CashRegisterStatusField.SerialNumber) ? register.SerialNumber : null,
                Asked(CashRegisterStatusField.SessionStatus) ? register.SessionStatus : (int?)null);
        }

        #endregion

        #region IOperationService: EGAIS

        public void AddEgaisMarkStatusIntoQueue(IReadOnlyList<(string exciseStamp, string fsrarId, ExciseStatus exciseStatus, DateTime date)> data) =>
            Add(egaisCalls, new HostRecord(nameof(AddEgaisMarkStatusIntoQueue), null, string.Join(", ", data.Select(d => $"{d.exciseStamp}: {d.exciseStatus}")), data));

        public void AddEgaisMarkEventForCocktailsVolume(IReadOnlyCollection<(string actCodeOrMasterBoxExciseStamp, int? volume)> egaisUnsealProductData, string fsrarId,
            DateTime chequeDate, IUser user, IRestaurantSection section) =>
            Add(egaisCalls, new HostRecord(nameof(AddEgaisMarkEventForCocktailsVolume), fsrarId, string.Join(", ", egaisUnsealProductData.Select(d => $"{d.actCodeOrMasterBoxExciseStamp}: {d.volume}")), egaisUnsealProductData));

        public void AddEgaisMarkEventForBeer(IReadOnlyCollection<(Guid productId, decimal? amount)> egaisUnsealProductData, string fsrarId, DateTime openTime, IUser user,
            IRestaurantSection section) =>
            Add(egaisCalls, new HostRecord(nameof(AddEgaisMarkEventForBeer), fsrarId, string.Join(", ", egaisUnsealProductData.Select(d => $"{d.productId}: {d.amount}")), egaisUnsealProductData));

        public void AddEventToProcessProductDatasIntoClosed(IReadOnlyList<(Guid id, int? volume, string exciseStamp, string ean, decimal amount)> productDatas,
            string fsrarId, DateTime date, IUser user, string cashRegisterNumber, string shift, string chequeNumber) =>
            Add(egaisCalls, new HostRecord(nameof(AddEventToProcessProductDatasIntoClosed), fsrarId,
                $"register {cashRegisterNumber}, shift {shift}, cheque {chequeNumber}: " + string.Join(", ", productDatas.Select(d => $"{d.exciseStamp} {d.volume} x {d.amount}")), productDatas));

        /// <summary>
        /// Throws EgaisDataException naming the stamps the host's EGAIS data does not know, those
        /// with no volume left and those registered to another FSRAR id.
        /// </summary>
        public void ExistsEgaisMarkInfo(IReadOnlyList<string> exciseStamps, string fsrarId)
        {
            Add(egaisCalls, new HostRecord(nameof(ExistsEgaisMarkInfo), fsrarId, string.Join(", ", exciseStamps), exciseStamps));
            var known = exciseStamps.Select(s => EgaisMarks.FirstOrDefault(m => m.ExciseStamp == s)).Where(m => m != null).ToList();
            var unknown = exciseStamps.Where(s => known.All(m => m.ExciseStamp != s)).ToList();
            var empty = known.Where(m => m.IsEmpty).Select(m => m.ExciseStamp).ToList();
            var foreign = known.Where(m => m.FsrarId != fsrarId).Select(m => (m.ExciseStamp, m.FsrarId)).ToList();
            if (unknown.Count + empty.Count + foreign.Count == 0)
                return;
            var problems = new[] { (unknown.Count, "unknown to EGAIS"), (empty.Count, "without volume"), (foreign.Count, "of another FSRAR id") };
            throw new EgaisDataException("Excise stamps " + string.Join(", ", problems.Where(p => p.Item1 > 0).Select(p => p.Item2)) + ".",
                unknown.Count > 0 ? unknown : null, null, empty.Count > 0 ? empty : null, foreign.Count > 0 ? foreign : null);
        }

        public IReadOnlyCollection<int> GetEgaisProductPackageVolumes(Guid productId) =>
            EgaisMarks.Where(m => m.ProductId == productId).Select(m => m.Volume).Distinct().ToList();

        public IReadOnlyCollection<(Guid productId, int volume)> GetEgaisProductPackageVolumes(string exciseStamp, string fsrarId) =>
            EgaisMarks.Where(m => m.ExciseStamp == exciseStamp && m.FsrarId == fsrarId).Select(m => (m.ProductId, m.Volume)).ToList();

        #endregion

        #region IOperationService: buttons and cheque task processors

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback) =>
            Keep(pluginMenuButtons, (caption, callback));

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null) =>
            Keep(orderEditScreenButtons, (caption, callback));

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor) => Keep(chequeTaskProcessors, processor);

        private static T Button<T>(List<(string Caption, T Callback)> buttons, string caption) =>
            Copy(buttons).FirstOrDefault(b => b.Caption == caption).Callback ?? throw new InvalidOperationException($"No button '{caption}'.");

        #endregion

        #region PluginContext.Integration and PluginContext.Services

        public string GetDataStorageDirectoryPath() => DataFolder;

        public string GetConfigsDirectoryPath() => ConfigsFolder;

        public string GetApplicationVersion() => ApplicationVersion;

        public object GetService(Type serviceType) => serviceType == typeof(IOperationServiceInternal) ? this : null;

        #endregion

        private static IReadOnlyList<T> Copy<T>(List<T> list)
        {
            lock (list) return list.ToList();
        }

        private static void Add<T>(List<T> list, T item)
        {
            lock (list) list.Add(item);
        }

        private static IDisposable Keep<T>(List<T> list, T item)
        {
            Add(list, item);
            return Disposable.Create(() => { lock (list) list.Remove(item); });
        }

        private sealed class TerminalSettings : IHostTerminalSettings
        {
            public Guid Id { get; set; }
            public bool IsMainTerminal { get; set; }
        }

        private sealed class Printer : IReceiptPrinter
        {
        }
    }
}
