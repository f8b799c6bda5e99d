/*
 * Starts the alcohol marking plugin and tears it down. The constructor sets up logging and runs
 * startup on a background task. A non-main terminal first polls the main terminal until it
 * answers. Initialization then pushes each long-lived disposable onto a stack. The main terminal
 * also creates the periodic managers and, after initialization, loads nomenclature and notifies
 * about expired certificates. Dispose cancels polling and releases the stacked objects in reverse
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Bootstrapper;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Managers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Managers;
using Brarovo.Front.Api.Attributes;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    [PluginLicenseModuleId(ModuleId)]
    public sealed class AlcoholMarkingPlugin : IFrontPlugin
    {
        public const int ModuleId = 21059501;
        
        /// <summary>
        /// A stack, so Dispose releases subscriptions in the reverse order of their registration.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();
        /// <summary>
        /// Lazy, so the container is resolved on first use rather than during field initialization,
        /// which runs before the constructor body calls InitializeLogger.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        /// <summary>
        /// Shared by the startup task and the ping loop; Dispose cancels it.
        /// </summary>
        private readonly CancellationTokenSource ctsPingMainTerminal = new CancellationTokenSource();
        
        /// <summary>
        /// Both manager fields stay null on a non-main terminal, because only
        /// CreatePeriodManagersSubscription assigns them; InitializeCreateOsuDocuments receives
        /// them as they are.
        /// </summary>
        private ChestnyZnakExchangeManager exchangeManager = null;
        private CreationBeerEgaisWriteOffActsManager creationBeerEgaisWriteOffActsManager = null;

        public AlcoholMarkingPlugin()
        {
            Bootstrapper.Bootstrapper.InitializeLogger();
            // The constructor returns before initialization finishes; the continuation only logs
            // the exception when the startup task faults.
            Task.Run(OnPluginStarted, ctsPingMainTerminal.Token)
                .ContinueWith(t => log.Value.Error("Error while initialize plugin.", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        private async Task OnPluginStarted()
        {
            var isMainTerminal = PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal;
            
            // A non-main terminal does no initialization until the main terminal has answered or
            // the token is cancelled.
            if (!isMainTerminal)
                await PingMainTerminal();
            
            MainInitialization(isMainTerminal);
            
            if (isMainTerminal)
                RunOperationsAfterInitialization();
        }

        private async Task PingMainTerminal()
        {
            DateTime lastNotificationTime = DateTime.Now;
            var configCaller = new ConfigExternalOperationsCaller();
            // Records whether the user has already seen a failure, so the restored-connection
            // message appears only after an earlier error.
            bool errorOccurred = false;
            
            log.Value.Info("Ping main terminal.");
            
            while (!ctsPingMainTerminal.IsCancellationRequested)
            {
                try
                {
                    // The returned config is discarded; the call only serves as a reachability
                    // probe, and any exception counts as a failed ping.
                    configCaller.GetConfig();
                    log.Value.Info("Ping main terminal successful.");

                    if (errorOccurred)
                    {
                        PluginContext.Operations.AddNotificationMessage(UIResources.ConnectionWithMainTerminalRestored, UIResources.NotificationPluginName);
                    }
                    
                    break;
                }
                catch (Exception ex)
                {
                    log.Value.Error("Error while ping main terminal.\n" + ex.Message);

                    // The first failure always notifies; later ones notify at most once per 5
                    // minutes. With a 30-second retry, failures at 0:00, 0:30 and so on give a
                    // second message on the first failed attempt at or after 5:00.
                    if (!errorOccurred || DateTime.Now - lastNotificationTime >= TimeSpan.FromMinutes(5))
                    {
                        errorOccurred = true;
                        PluginContext.Operations.AddErrorMessage(ex.Message, UIResources.NotificationPluginName);
                        lastNotificationTime = DateTime.Now;
                    }

                    // Waits 30 seconds before retrying; cancelling the token ends the wait early.
                    await Task.Delay(TimeSpan.FromSeconds(30), ctsPingMainTerminal.Token);
                }
            }
        }

        private void MainInitialization(bool isMainTerminal)
        {
            log.Value.Info("Initialize plugin.");
            Bootstrapper.Bootstrapper.Initialize(PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal);

            // Runs before InitializeCreateOsuDocuments so the manager fields are already set when
            // they are passed on.
            if (isMainTerminal)
                CreatePeriodManagersSubscription();

            Bootstrapper.Bootstrapper.InitializeCreateOsuDocuments(isMainTerminal, exchangeManager, creationBeerEgaisWriteOffActsManager);

            subscriptions.Push(new PluginOperationsButtons());
            subscriptions.Push(new OrdersTracker());
            subscriptions.Push(PluginContext.Operations.RegisterChequeTaskProcessor(new ChequeTaskProcessor()));
            subscriptions.Push(new CafeSessionSubscriptions());

            var config = ContainerService.Instance.Resolve<IConfigService>().GetConfig();

            if (config.IsNeedStrongAlcoholSaleByTimeControl)
                ContainerService.Instance.Resolve<IStrongAlcoholSaleByTimeManager>().StartCheckStrongAlcoholSaleTimeTask();

            log.Value.Info("Starting send all excise stamps status data to server on plugin start.");
            // Runs at every start, so statuses left unsent by an earlier session are sent again.
            ContainerService.Instance.Resolve<Common.Interfaces.IStrongAlcoholOperations>().SendAllUnsentExciseStampsStatusToServer();
            // Loads the config, lets TerminalsActualizer update it, then saves the same object
            // back.
            CreateDefaultConfig();
            
            subscriptions.Push(new AlcoholVolumeCheckManager());
        }

        /// <summary>
        /// Main terminal only. Each step has its own try/catch, so a nomenclature failure does not
        /// block the certificate notification. ExternalPluginOperations is registered after both
        /// steps whatever their outcome.
        /// </summary>
        private void RunOperationsAfterInitialization()
        {
            try
            {
                if (ContainerService.Instance.Resolve<IConfigService>().GetConfig().IsAutoSyncNomenclature)
                {
                    log.Value.Info("Load nomenclature on plugin started.");
                    ContainerService.Instance.Resolve<INomenclatureSynchronizationManager>().LoadNomenclature();
                }
                else
                {
                    log.Value.Info("Auto sync nomenclature is disabled.");
                }
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while load nomenclature on plugin started.", ex);
            }

            try
            {
                log.Value.Info("Notified expired certificates.");
                ContainerService.Instance.Resolve<CommonNotifications>().NotifiedExpiredCertificates();
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while notified expired certificates.", ex);
            }

            subscriptions.Push(new ExternalPluginOperations.ExternalPluginOperations());
        }

        private void CreatePeriodManagersSubscription()
        {
            exchangeManager = new ChestnyZnakExchangeManager();
            subscriptions.Push(exchangeManager);

            subscriptions.Push(new CleanAlcoholMarkingPluginDbManager());
            
            // Kept only in this field and handed to InitializeCreateOsuDocuments; it is not placed
            // on the subscription stack.
            creationBeerEgaisWriteOffActsManager = new CreationBeerEgaisWriteOffActsManager();
        }

        private void CreateDefaultConfig()
        {
            var configService = ContainerService.Instance.Resolve<IConfigService>();
            var config = configService.GetConfig();
            var terminalsActualizer = new TerminalsActualizer();
            
            terminalsActualizer.Actualize(config);

            configService.SaveConfig(config);
        }

        public void Dispose()
        {
            // Cancelling first stops a ping loop that is still retrying.
            ctsPingMainTerminal?.Cancel();
            
            while (subscriptions.Any())
            {
                var subscription = subscriptions.Pop();

                // A RemotingException is swallowed so the remaining subscriptions are still
                // disposed; any other exception leaves the loop, and the rest stay on the stack.
                try
                {
                    subscription.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
            }
        }
    }
}
