/*
 * Registers the plugin's services in the shared ContainerService.Instance container at startup.
 * Helper, view and manager services are created the same way on every terminal. Storage, config,
 * nomenclature sync and the Chestny Znak and write-off-act managers are chosen by isMainTerminal.
 * A main terminal gets objects that work on local storage and the configs directory. Any other
 * terminal gets caller objects that implement the same interfaces. The class keeps no state of its
 * own; all results live in the container.
 */
using System.Dynamic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Managers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Bootstrapper {
    static class Bootstrapper {
		/// <summary>
		/// Регистрация Logger из Api без всех других зависимостей
		/// </summary>
		public static void InitializeLogger() {
			// Регистрируем сервисы
			ContainerService.Instance.Register<ILogAlcoholMarkingPlugin>(() => new LogWrapper(PluginContext.Log)).AsSingleton();
		}
        /// <summary>
        /// Registers every service except the logger and the two managers handled by
        /// InitializeCreateOsuDocuments. The isMainTerminal flag decides whether the data and
        /// config interfaces resolve to local storage or to external callers.
        /// </summary>
        public static void Initialize(bool isMainTerminal)
        {
            // Only DatabaseException is caught. Its message is shown as a plugin notification and
            // then rethrown, so the caller still sees the failure. Any other exception passes up
            // without a notification.
            try {
                // Регистрируем сервисы
                ContainerService.Instance.Register<IBarcodeHelper>(() => new BarcodeHelper()).AsSingleton();
                ContainerService.Instance.Register<IFiscalRegisterHelper>(() => new FiscalRegisterHelper()).AsSingleton();
                ContainerService.Instance.Register<IViewModelInterfaceResolver>(() => new ViewModelInterfaceResolver()).AsSingleton();
                ContainerService.Instance.Register<IWindowsShower>(() => new WindowsShower()).AsSingleton();
                ContainerService.Instance.Register<IWindowResourceHelper>(() => new WindowResourceHelper()).AsSingleton();
                // Регистрируем менеджер для выполнения миграций
                ContainerService.Instance.Register(() => new MigrationsRunner()).AsSingleton();
                ContainerService.Instance.Register(() => new DecimalHelper()).AsSingleton();
                ContainerService.Instance.Register<IStrongAlcoholOperations>(() => new StrongAlcoholOperations()).AsSingleton();
                ContainerService.Instance.Register<IUtmExchangeManager>(() => new UtmExchangeManager()).AsSingleton();                  
                ContainerService.Instance.Register<IDraughtBeerOperations>(() => new DraughtBeerOperations()).AsSingleton();
                ContainerService.Instance.Register<IStrongAlcoholSaleByTimeManager>(() => new StrongAlcoholSaleByTimeManager()).AsSingleton();

                ContainerService.Instance.Register(() => new CommonNotifications()).AsSingleton();

                ContainerService.Instance.Register<IStrongAlcoholDataOperations>(() => new StrongAlcoholDataOperations()).AsSingleton();
                // The storage object is built on every terminal, including non-main ones, where
                // none of the registrations below uses it. If its construction throws a
                // DatabaseException, the catch below reports it.
                var databases = new AlcoholMarkingPluginStorage(PluginContext.Integration.GetDataStorageDirectoryPath());              
                
                // This stays null on the main terminal. On any other terminal one shared instance
                // backs all seven database interfaces below.
                DbExternalOperationsCaller externalOperationsCaller = null;
                if (!isMainTerminal)
                {
                    externalOperationsCaller = new DbExternalOperationsCaller();
                }
                // The casts give each ternary a common interface type. The one storage object, or
                // the one caller, serves every interface. For example, with isMainTerminal false,
                // IKegTapAndAmountDbOperations and ICommonDbOperations both resolve to the same
                // DbExternalOperationsCaller.
                var kegDatabase = isMainTerminal ? (IKegTapAndAmountDbOperations)databases : externalOperationsCaller;
                var openForBottlingDatabase = isMainTerminal ? (IOpenForBottlingDbOperations)databases : externalOperationsCaller;
                var commonMarkDbOperations = isMainTerminal ? (ICommonMarkDbOperations)databases : externalOperationsCaller;
                var commonDbOperations = isMainTerminal ? (ICommonDbOperations)databases : externalOperationsCaller;
                var orderSaleDataOperations = isMainTerminal ? (IOrderSaleDataDbOperations)databases : externalOperationsCaller;
                var beerMarkSalesDbOperations = isMainTerminal ? (IPackedBeerMarkSaleDbOperations)databases : externalOperationsCaller;
                // A main terminal reads configuration from the integration's configs directory.
                // Other terminals use ConfigExternalOperationsCaller.
                var config = isMainTerminal ? (IConfigService)new MainTerminalConfigService(PluginContext.Integration.GetConfigsDirectoryPath()) 
                    : new ConfigExternalOperationsCaller();
                var localReturnVolumeDbOperations = isMainTerminal ? (ILocalReturnVolumeDbOperations)databases : externalOperationsCaller;
                // These registrations are not marked AsSingleton. Even so, each lambda returns the
                // captured instance chosen above, so every resolve gets that same object.
                ContainerService.Instance.Register<IConfigService>(() => config);
                ContainerService.Instance.Register<IKegTapAndAmountDbOperations>(() => kegDatabase);
                ContainerService.Instance.Register<IOpenForBottlingDbOperations>(() => openForBottlingDatabase);
                ContainerService.Instance.Register<ICommonMarkDbOperations>(() => commonMarkDbOperations);
                ContainerService.Instance.Register<ICommonDbOperations>(() => commonDbOperations);
                ContainerService.Instance.Register<IOrderSaleDataDbOperations>(() => orderSaleDataOperations);
                ContainerService.Instance.Register<IPackedBeerMarkSaleDbOperations>(() => beerMarkSalesDbOperations);
                ContainerService.Instance.Register<ILocalReturnVolumeDbOperations>(() => localReturnVolumeDbOperations); 

                // A main terminal runs synchronization itself, while other terminals use
                // NomenclatureSynchronizationOperationsCaller. Both are typed as
                // INomenclatureSynchronizationManager.
                var nomenclatureSynchronizationManager = isMainTerminal 
                    ? (INomenclatureSynchronizationManager)new NomenclatureSynchronizationManager() 
                    : new NomenclatureSynchronizationOperationsCaller();
                
                // Because of the cast above, the inferred registration type is
                // INomenclatureSynchronizationManager, not either concrete class.
                ContainerService.Instance.Register(() => nomenclatureSynchronizationManager);
                ContainerService.Instance.Register(() => new CommonSettingsAndOperations()).AsSingleton();
                ContainerService.Instance.Register(() => new LightAlcoholSettingsAndOperations()).AsSingleton();
                ContainerService.Instance.Register(() => new MarkSettingsAndOperations()).AsSingleton();
                ContainerService.Instance.Register(() => new StrongAlcoholSettingsAndOperations()).AsSingleton();
            }
            catch (DatabaseException exception) {
                PluginContext.Operations.AddErrorMessage(exception.Message, UIResources.NotificationPluginName);
                throw;
            }
        }

        /// <summary>
        /// The two managers are constructed by the caller and passed in. On a non-main terminal
        /// both arguments are ignored, and each interface gets its own new
        /// DbExternalOperationsCaller, separate from the one created in Initialize.
        /// </summary>
        public static void InitializeCreateOsuDocuments(bool isMainTerminal,
            ChestnyZnakExchangeManager exchangeManager, CreationBeerEgaisWriteOffActsManager creationBeerEgaisWriteOffActsManager) {
            try
            {
                var exchangeManagerForRegister =
                    isMainTerminal
                        ? (IChestnyZnakExchangeManager) exchangeManager
                        : new DbExternalOperationsCaller();

                // The registered type is inferred from the cast, so this is
                // IChestnyZnakExchangeManager. On a main terminal it returns the exact
                // exchangeManager instance that was passed in.
                ContainerService.Instance.Register(() => exchangeManagerForRegister);

                var creationBeerEgaisWriteOffActsManagerForRegister =
                    isMainTerminal
                        ? (ICreationBeerEgaisWriteOffActsManager) creationBeerEgaisWriteOffActsManager
                        : new DbExternalOperationsCaller();

                // This is registered as ICreationBeerEgaisWriteOffActsManager. As with the
                // exchange manager, the lambda returns the single object captured above on every
                // resolve.
                ContainerService.Instance.Register(() => creationBeerEgaisWriteOffActsManagerForRegister);
            }
            catch (DatabaseException exception)
            {
                // The handling matches Initialize: the message is shown under the plugin's
                // notification name and the exception is rethrown to the caller.
                PluginContext.Operations.AddErrorMessage(exception.Message, UIResources.NotificationPluginName);
                throw;
            }
        }
    }
}
