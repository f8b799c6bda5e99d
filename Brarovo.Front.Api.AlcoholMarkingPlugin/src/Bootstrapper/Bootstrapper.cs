/*
 * Fills the plugin's shared ContainerService.Instance with factory registrations, most marked
 * AsSingleton, so consumers resolve services by interface or by concrete type. InitializeLogger
 * and InitiliazeCommonDependencies register the logger, helpers, domain operations, UTM HTTP
 * services and the settings-and-operations objects. InitializeTerminalDependencies and
 * InitializeCreateOsuDocuments register storage, config and manager interfaces. On the main
 * terminal those are backed by local objects, and on any other terminal by callers that forward to
 * external operations. The catch blocks resolve IPluginOperations, and ICocktailVolumeProcessor's
 * factory resolves the logger and two storage interfaces, so those registrations must exist before
 * these points run.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Managers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Bootstrapper
{
    /// <summary>
    /// Static registration entry points; each method only adds factories to the container and
    /// returns nothing.
    /// </summary>
    static class Bootstrapper
    {
        #region Библиотеки Brarovo

        /// <summary>
        /// Registers the logger wrapper; it is needed by services whose factories resolve
        /// ILogAlcoholMarkingPlugin, such as CocktailVolumeProcessor.
        /// </summary>
        public static void InitializeLogger()
        {
            // PluginContext.Log is read inside the lambda, so it is taken when the factory first
            // runs rather than when this method is called.
            ContainerService.Instance.Register<ILogAlcoholMarkingPlugin>(() => new LogWrapper(PluginContext.Log)).AsSingleton();
        }

        #endregion

        #region Общие зависимости (для плагина на клиенте и на основном сервере)

        /// <summary>
        /// Инициализирует общие зависимости (для плагина на клиенте и на основном сервере)
        /// </summary>
        public static void InitiliazeCommonDependencies()
        {
            // Each service gets its own freshly built *Dependencies object inside its factory, so
            // nothing here shares a dependencies instance.
            ContainerService.Instance.Register<IBarcodeHelper>(() => new BarcodeHelper()).AsSingleton();
            ContainerService.Instance.Register<IFiscalRegisterHelper>(() => new FiscalRegisterHelper(new FiscalRegisterHelperDependencies()))
                                                                        .AsSingleton();
            ContainerService.Instance.Register<IViewModelInterfaceResolver>(() => new ViewModelInterfaceResolver()).AsSingleton();
            ContainerService.Instance.Register<IWindowsShower>(() => new WindowsShower(new WindowsShowerDependencies())).AsSingleton();
            ContainerService.Instance.Register<IWindowResourceHelper>(() => new WindowResourceHelper(new WindowResourceHelperDependencies())).AsSingleton();
            ContainerService.Instance.Register<MigrationsRunner>(() => new MigrationsRunner()).AsSingleton();
            // No type argument is given, so the registration key is the type inferred from the
            // lambda, and consumers must resolve it as DecimalHelper itself.
            ContainerService.Instance.Register(() => new DecimalHelper()).AsSingleton();
            ContainerService.Instance.Register<IStrongAlcoholOperations>(() => new StrongAlcoholOperations(new StrongAlcoholOperationsDependencies()))
                .AsSingleton();
            // The three Resolve calls sit inside the lambda, so they run only when
            // ICocktailVolumeProcessor is first resolved. ILocalReturnVolumeDbOperations and
            // IOrderSaleDataDbOperations are registered by InitializeTerminalDependencies, which
            // must therefore have run by then.
            ContainerService.Instance.Register<ICocktailVolumeProcessor>(() => new CocktailVolumeProcessor(
                ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>(),
                ContainerService.Instance.Resolve<ILocalReturnVolumeDbOperations>(),
                ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>()
            )).AsSingleton();
            ContainerService.Instance.Register<IUtmExchangeManager>(() => new UtmExchangeManager(
                new UtmExchangeManagerDependencies()
            )).AsSingleton();
            ContainerService.Instance.Register<IDraughtBeerOperations>(() => new DraughtBeerOperations(new DraughtBeerOperationsDependencies())).AsSingleton();
            ContainerService.Instance.Register<IStrongAlcoholSaleByTimeManager>(() => new StrongAlcoholSaleByTimeManager(new StrongAlcoholSaleByTimeManagerDependencies())).AsSingleton();
            ContainerService.Instance.Register<IInventarisationDraftLockWatcher>(() => new InventarisationDraftLockWatcher(new InventarisationDraftLockWatcherDependencies())).AsSingleton();
            // Registered under its concrete type CommonNotifications, like the other calls here
            // without a type argument.
            ContainerService.Instance.Register(() => new CommonNotifications(new CommonNotificationsDependencies())).AsSingleton();
            ContainerService.Instance.Register<IStrongAlcoholDataOperations>(() => new StrongAlcoholDataOperations(new StrongAlcoholDataOperationsDependencies()))
                .AsSingleton();
            ContainerService.Instance.Register<IPluginOperations>(() => new PluginOperations()).AsSingleton();
            ContainerService.Instance.Register<IPluginNotifications>(() => new PluginNotifications()).AsSingleton();
            ContainerService.Instance.Register<IPluginServices>(() => new PluginServices()).AsSingleton();
            ContainerService.Instance.Register<INomenclatureService>(() => new NomenclatureService()).AsSingleton();

            ContainerService.Instance.Register<IScanViewModelDependencies>(() => new ScanViewModelDependencies()).AsSingleton();
            ContainerService.Instance.Register<IHttpClientFactory>(() => new HttpClientFactory()).AsSingleton();
            ContainerService.Instance.Register<IXmlConverter>(() => new XmlConverter()).AsSingleton();
            ContainerService.Instance.Register<IUtmHttpCallService>(() => new HttpCallService(new HttpCallServiceDependencies()))
                .AsSingleton();
            ContainerService.Instance.Register<IServiceFactory>(() => new ServiceFactory()).AsSingleton();

            // The four settings-and-operations registrations each pair a new
            // BaseSettingsAndOperationsDependencies with their own dependencies type and are keyed
            // by concrete class.
            ContainerService.Instance.Register(() => new CommonSettingsAndOperations(
                                                    new BaseSettingsAndOperationsDependencies(),
                                                    new CommonSettingsAndOperationsDependencies())).AsSingleton();
            ContainerService.Instance.Register(() => new LightAlcoholSettingsAndOperations(
                                                    new BaseSettingsAndOperationsDependencies(),
                                                    new LightAlcoholSettingsAndOperationsDependencies())).AsSingleton();
            ContainerService.Instance.Register(() => new MarkSettingsAndOperations(
                                                    new BaseSettingsAndOperationsDependencies(),
                                                    new MarkSettingsAndOperationsDependencies())).AsSingleton();
            ContainerService.Instance.Register(() => new StrongAlcoholSettingsAndOperations(
                                                    new BaseSettingsAndOperationsDependencies(),
                                                    new StrongAlcoholSettingsAndOperationsDependencies())).AsSingleton();
        }

        #endregion

        #region Зависимости для плагина на клиенте и на основном сервере

        /// <summary>
        /// Chooses the backing object for every storage and config interface from isMainTerminal.
        /// On the main terminal the local storage object serves all the storage interfaces.
        /// Otherwise one DbExternalOperationsCaller instance serves all of them and forwards the
        /// calls.
        /// </summary>
        public static void InitializeTerminalDependencies(bool isMainTerminal)
        {
            try
            {
                // The storage is constructed under the integration's data directory whatever
                // isMainTerminal is, so a DatabaseException from it reaches the catch below on any
                // terminal.
                var database = new AlcoholMarkingPluginStorage(PluginContext.Integration.GetDataStorageDirectoryPath(), new AlcoholMarkingPluginStorageDependencies());

                // Stays null on the main terminal, but every ternary below then picks database, so
                // the null is never registered.
                var dbExternalOperationsCaller = isMainTerminal ? null : new DbExternalOperationsCaller(new DbExternalOperationsCallerDependencies());
                // The cast gives the conditional a common interface type, letting the other branch
                // convert to it implicitly; without it the two class types would not form a valid
                // conditional expression.
                var kegDatabase = isMainTerminal ? (IKegTapAndAmountDbOperations)database : dbExternalOperationsCaller;
                var openForBottlingDatabase = isMainTerminal ? (IOpenForBottlingDbOperations)database : dbExternalOperationsCaller;
                var commonMarkDbOperations = isMainTerminal ? (ICommonMarkDbOperations)database : dbExternalOperationsCaller;
                var commonDbOperations = isMainTerminal ? (ICommonDbOperations)database : dbExternalOperationsCaller;
                var orderSaleDataOperations = isMainTerminal ? (IOrderSaleDataDbOperations)database : dbExternalOperationsCaller;
                var beerMarkSalesDbOperations = isMainTerminal ? (IPackedBeerMarkSaleDbOperations)database : dbExternalOperationsCaller;
                // On the main terminal configs are read from the integration's configs directory;
                // elsewhere config reads go through ConfigExternalOperationsCaller.
                var config =  isMainTerminal
                    ? (IConfigService)new MainTerminalConfigService(PluginContext.Integration.GetConfigsDirectoryPath(), new MainTerminalConfigServiceDependencies())
                    : new ConfigExternalOperationsCaller(new ConfigExternalOperationsCallerDependencies());
                var localReturnVolumeDbOperations = isMainTerminal ? (ILocalReturnVolumeDbOperations)database : dbExternalOperationsCaller;
                var inventarisationDraftDbOperations = isMainTerminal ? (IInventarisationDraftDbOperations)database : dbExternalOperationsCaller;

                // These registrations lack AsSingleton, but each lambda returns an instance
                // captured once above, so every resolve still yields the same object.
                ContainerService.Instance.Register<IConfigService>(() => config);
                ContainerService.Instance.Register<IKegTapAndAmountDbOperations>(() => kegDatabase);
                ContainerService.Instance.Register<IOpenForBottlingDbOperations>(() => openForBottlingDatabase);
                ContainerService.Instance.Register<ICommonMarkDbOperations>(() => commonMarkDbOperations);
                ContainerService.Instance.Register<ICommonDbOperations>(() => commonDbOperations);
                ContainerService.Instance.Register<IOrderSaleDataDbOperations>(() => orderSaleDataOperations);
                ContainerService.Instance.Register<IPackedBeerMarkSaleDbOperations>(() => beerMarkSalesDbOperations);
                ContainerService.Instance.Register<ILocalReturnVolumeDbOperations>(() => localReturnVolumeDbOperations);
                ContainerService.Instance.Register<IInventarisationDraftDbOperations>(() => inventarisationDraftDbOperations);

                // Same split as the storage interfaces: a local synchronization manager on the
                // main terminal, a forwarding caller elsewhere.
                var nomenclatureSynchronizationManager = isMainTerminal ? (INomenclatureSynchronizationManager)(new NomenclatureSynchronizationManager(new NomenclatureSynchronizationManagerDependencies()))
                    : new NomenclatureSynchronizationOperationsCaller(new NomenclatureSynchronizationOperationsCallerDependencies());

                // The key is inferred from the variable's declared type,
                // INomenclatureSynchronizationManager, not from the runtime class.
                ContainerService.Instance.Register(() => nomenclatureSynchronizationManager);

            }
            catch (DatabaseException e)
            {
                // Only DatabaseException is reported as a plugin notification, which needs
                // IPluginOperations already registered by InitiliazeCommonDependencies. The bare
                // throw then rethrows it with its stack so the caller still sees startup fail.
                // Other exception types propagate without a notification.
                ContainerService.Instance.Resolve<IPluginOperations>().AddErrorMessage(e.Message, UIResources.NotificationPluginName);
                throw;
            }
        }

        #endregion

        #region Зависимости для плагина на основном сервере

        /// <summary>
        /// The passed-in managers are registered only when isMainTerminal is true; on other
        /// terminals they are ignored and forwarding callers stand in for them.
        /// </summary>
        public static void InitializeCreateOsuDocuments(bool isMainTerminal, ChestnyZnakExchangeManager exchangeManager, CreationBeerEgaisWriteOffActsManager creationBeerEgaisWriteOffActsManager)
        {
            try
            {
                // Each interface gets a separate new DbExternalOperationsCaller on non-main
                // terminals, distinct from the one created in InitializeTerminalDependencies.
                var exchangeManagerForRegister = isMainTerminal ? (IChestnyZnakExchangeManager) exchangeManager : new DbExternalOperationsCaller(new DbExternalOperationsCallerDependencies());
                ContainerService.Instance.Register<IChestnyZnakExchangeManager>(() => exchangeManagerForRegister);

                var creationBeerEgaisWriteOffActsManagerForRegister = isMainTerminal ? (ICreationBeerEgaisWriteOffActsManager) creationBeerEgaisWriteOffActsManager : new DbExternalOperationsCaller(new DbExternalOperationsCallerDependencies());
                // The key is inferred as ICreationBeerEgaisWriteOffActsManager from the variable's
                // declared type; the captured instance makes repeated resolves return the same
                // object.
                ContainerService.Instance.Register(() => creationBeerEgaisWriteOffActsManagerForRegister);
            }   
            catch (DatabaseException e)
            {
                // Same reporting as in InitializeTerminalDependencies: the message is shown under
                // the plugin's notification name and the exception is rethrown unchanged.
                ContainerService.Instance.Resolve<IPluginOperations>().AddErrorMessage(e.Message, UIResources.NotificationPluginName);
                throw;
            }
        }
        
        #endregion
    }
}
