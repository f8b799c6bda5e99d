/*
 * Runs the alcohol-marking plug-in's lifetime inside the front terminal host. The constructor sets
 * up common dependencies and the logger, then starts OnPluginStarted in the background. On a
 * non-main terminal, OnPluginStarted first retries reading the main terminal's config until it
 * answers or the plug-in is disposed. Initialization then builds terminal dependencies, the
 * main-only exchange and write-off managers, and the subscriptions and services, runs config
 * migrations and releases an inventarisation draft lock held by this terminal. The main terminal
 * also starts nomenclature sync, certificate notices and external operations. Objects that must
 * stop with the plug-in go onto one stack, which Dispose empties in reverse order after cancelling
 * the ping.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Bootstrapper;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Managers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Managers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    [PluginLicenseModuleId(ModuleId)]
    public sealed class AlcoholMarkingPlugin : IFrontPlugin
    {
        /// <summary>
        /// Licence module id, passed to the PluginLicenseModuleId attribute on the class.
        /// </summary>
        public const int ModuleId = 21059501;

        /// <summary>
        /// Created only on the main terminal in CreatePeriodManagersSubscription and null
        /// elsewhere; both fields are passed as they are to InitializeCreateOsuDocuments.
        /// </summary>
        private ChestnyZnakExchangeManager exchangeManager;
        private CreationBeerEgaisWriteOffActsManager creationBeerEgaisWriteOffActsManager;

        /// <summary>
        /// Objects that must end with the plug-in; Dispose pops them, so the last pushed is
        /// disposed first.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();

        private readonly IAlcoholMarkingPluginDependencies deps;
        /// <summary>
        /// Cancelled by Dispose; it can keep the background start from running, ends the retry wait
        /// in PingMainTerminal and stops its loop.
        /// </summary>
        private readonly CancellationTokenSource ctsPingMainTerminal = new CancellationTokenSource();

        public AlcoholMarkingPlugin() : this(new AlcoholMarkingPluginDependencies()) { }

        internal AlcoholMarkingPlugin(IAlcoholMarkingPluginDependencies deps) : this(deps, true) { }

        /// <summary>
        /// With startPlugin false only the common dependencies and logger are set up, so a caller
        /// can drive OnPluginStarted or its steps directly.
        /// </summary>
        internal AlcoholMarkingPlugin(IAlcoholMarkingPluginDependencies deps, bool startPlugin)
        {
            this.deps = deps;
            try
            {

                Bootstrapper.Bootstrapper.InitiliazeCommonDependencies();
                Bootstrapper.Bootstrapper.InitializeLogger();
                // Started without waiting, so the host gets the plug-in back at once;
                // OnPluginStarted catches its own failures.
                if (startPlugin)
                    Task.Run(OnPluginStarted, ctsPingMainTerminal.Token);
            }
            catch (Exception ex)
            {
                // Only these two exception types are logged and shown to the cashier with the
                // version hint; any other exception is caught here without a log entry or message.
                if (ex is ExternalCallException || ex is SerializationException)
                {
                    deps.Log.Value.Error($"Error while plugin initialization. Check connection with main terminal and plugin version on terminals.", ex);
                    deps.PluginOperations.Value.AddErrorMessage(string.Join(Environment.NewLine, ex.Message, UIResources.VersionConsistencyError), UIResources.NotificationPluginName);
                }
            }
        }

        internal async Task OnPluginStarted()
        {
            try
            {
                IHostTerminalSettings terminal = deps.PluginOperations.Value.GetHostTerminalSettings();

                // A non-main terminal stays here until the main terminal answers, and only then
                // runs the steps below.
                if (!terminal.IsMainTerminal)
                {
                    await PingMainTerminal();
                }

                // Migration and lock release run after initialization and each catches its own
                // errors, so a failure there does not undo it.
                MainInitialization(terminal);
                RunStartupMigrationIfNeed(deps.ConfigService.Value, terminal);
                ReleaseInventarisationDraftLockIfOwnedBy(terminal.Id);
                if (terminal.IsMainTerminal)
                {
                    RunOperationsAfterInitialization();
                }
            }
            catch (OperationCanceledException) when (ctsPingMainTerminal.IsCancellationRequested)
            {

            }
            catch (Exception ex)
            {
                // Reached for any failure other than a cancellation during Dispose, which the
                // filtered catch above swallows.
                deps.Log.Value.Error($"Error while plugin initialization.", ex);
                try
                {
                    // Connection and serialization failures get their message plus the
                    // version-consistency hint, anything else the generic start-up failure text.
                    var message = ex is ExternalCallException || ex is SerializationException
                        ? string.Join(Environment.NewLine, ex.Message, UIResources.VersionConsistencyError)
                        : UIResources.PluginStartupFailed;
                    deps.PluginOperations.Value.AddErrorMessage(message, UIResources.NotificationPluginName);
                }
                catch (Exception e)
                {
                    // Showing the message can itself fail, so that failure is only logged.
                    deps.Log.Value.Error($"Couldn't show the plugin initialization error to the cashier.", e);
                }
            }
        }

        private void ReleaseInventarisationDraftLockIfOwnedBy(Guid terminalId)
        {
            try
            {
                deps.InventarisationDraftDbOperations.Value.ReleaseInventarisationDraftLockIfOwnedBy(terminalId);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Failed to release inventarisation draft lock on plugin startup.", ex);
            }
        }

        private Task PingMainTerminal()
        {
            var configCaller = new ConfigExternalOperationsCaller(new ConfigExternalOperationsCallerDependencies());
            return PingMainTerminal(() => configCaller.GetConfig(), TimeSpan.FromSeconds(30)); //30 -- время для ожидания подключения к ведомому и она фиксированное
        }

        /// <summary>
        /// Calls getMainTerminalConfig until it returns without throwing, waiting retryDelay after
        /// each failure, and returns on success or once cancellation is seen. Taking the delegate
        /// and delay as parameters lets the retry run with any config source and interval.
        /// </summary>
        internal async Task PingMainTerminal(Func<Core.LocalConfigs.Config> getMainTerminalConfig, TimeSpan retryDelay)
        {
            bool versionMismatchOccurred = false;
            string lastLoggedError = null;

            deps.Log.Value.Info("Ping main terminal.");

            // The scope from BeginBackgroundCalls covers all attempts and ends when the method
            // leaves by success, cancellation or exception.
            using (ExternalOperationsCallerHelper.BeginBackgroundCalls())
                while (!ctsPingMainTerminal.IsCancellationRequested)
                {
                    try
                    {
                        getMainTerminalConfig();
                        deps.Log.Value.Info("Ping main terminal successful.");
                        return;
                    }
                    catch (Exception ex)
                    {
                        // The first SerializationException only sets versionMismatchOccurred and
                        // becomes the last message without being written; later ones are handled
                        // like any other error.
                        var needLogVersionMismatch = ex is SerializationException && !versionMismatchOccurred;
                        if (ex is SerializationException) versionMismatchOccurred = true;

                        // Only a change of message is logged, compared with the previous one:
                        // errors A, A, B, A give log entries for A, B, A.
                        if (ex.Message != lastLoggedError)
                        {
                            lastLoggedError = ex.Message;

                            if (!needLogVersionMismatch)
                                deps.Log.Value.Error(
                                    $"Error while ping main terminal (retry every {retryDelay.TotalSeconds} s, the same error is not repeated in the log).", ex);
                        }

                        // Throws OperationCanceledException if Dispose cancels during the wait;
                        // OnPluginStarted's filtered catch then ends startup quietly.
                        await Task.Delay(retryDelay, ctsPingMainTerminal.Token);
                    }
                }
        }

        private void MainInitialization(IHostTerminalSettings terminal)
        {
            deps.Log.Value.Info("Initialize plugin.");

            Bootstrapper.Bootstrapper.InitializeTerminalDependencies(terminal.IsMainTerminal);

            if (terminal.IsMainTerminal)
            {
                // Runs before InitializeCreateOsuDocuments so that call receives the managers
                // created here; on a non-main terminal it receives nulls.
                CreatePeriodManagersSubscription();
            }

            Bootstrapper.Bootstrapper.InitializeCreateOsuDocuments(terminal.IsMainTerminal, exchangeManager, creationBeerEgaisWriteOffActsManager);

            // Each pushed object is disposed by Dispose in reverse order.
            subscriptions.Push(new PluginOperationsButtons(new PluginOperationsButtonsDependencies()));
            subscriptions.Push(new OrdersTracker(new OrdersTrackerDependencies()));
            subscriptions.Push(deps.PluginOperations.Value.RegisterChequeTaskProcessor(new ChequeTaskProcessor(new ChequeTaskProcessorDependencies())));
            subscriptions.Push(new CafeSessionSubscriptions(new CafeSessionSubscribtionsDependencies()));

            // The sale-time check task, started here or later from the settings, ends with the
            // plug-in.
            subscriptions.Push(System.Reactive.Disposables.Disposable.Create(() => (deps.StrongAlcoholSaleByTimeManager.Value as IDisposable)?.Dispose()));
            if (deps.ConfigService.Value.GetConfig().IsNeedStrongAlcoholSaleByTimeControl)
                deps.StrongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();

            deps.Log.Value.Info("Starting send all excise stamps status data to server on plugin start.");
            // Runs at every start, on main and non-main terminals alike.
            deps.StrongAlcoholOperations.Value.SendAllUnsentExciseStampsStatusToServer();

            // Its exceptions are not caught here, so a failure ends MainInitialization before the
            // volume check manager below is added and goes to OnPluginStarted's catch.
            CreateDefaultConfig(terminal);

            subscriptions.Push(new AlcoholVolumeCheckManager(new AlcoholVolumeCheckManagerDependencies(), new AlcoholVolumeChecker(new AlcoholVolumeCheckerDependencies())));
        }

        /// <summary>
        /// Main terminal only. Each step catches its own errors, so a failure in one does not stop
        /// the later ones.
        /// </summary>
        private void RunOperationsAfterInitialization()
        {
            var configService = deps.ConfigService.Value;
            RunAutoSyncNomenclatureIfNeed(configService);

            NotifyExpiredCertificates();

            try
            {
                // If construction throws, nothing is pushed and the error is only logged.
                subscriptions.Push(new ExternalPluginOperations.ExternalPluginOperations(new ExternalPluginOperationsDependencies()));
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error while register external plugin operations.", ex);
            }
        }

        internal void RunStartupMigrationIfNeed(IConfigService configService, IHostTerminalSettings terminal)
        {
            try
            {
                // Both migrations address the config by this terminal's id and main flag.
                var terminalKey = (terminal.Id, terminal.IsMainTerminal);

                // The delegate returns whether it changed the config, with null HsCodeGroups
                // counting as unchanged; a true result from TryUpdateConfig is logged as a done
                // migration.
                if (configService.TryUpdateConfig(terminalKey, static config => config.HsCodeGroups?.IsDeprecatedPackedWaterOsuHsCodesRemovedFromInclude() ?? false, logOnUnchanged: false))
                    deps.Log.Value.Info("Startup migration: removed deprecated packed water HsCodes from config.");

                var isDraughtBeerWithoutTtk = false;
                // Outcomes: TTK mode already on leaves the config alone; draught beer on with TTK
                // off leaves it alone and marks the warning; otherwise TTK mode is switched on.
                // For example IsUseDraughtBeer false and UseVersionWithLoadTTK false sets the flag
                // and returns true.
                configService.TryUpdateConfig(terminalKey, config =>
                {
                    if (config.UseVersionWithLoadTTK)
                        return false;

                    if (config.IsUseDraughtBeer)
                    {
                        isDraughtBeerWithoutTtk = true;
                        return false;
                    }

                    deps.Log.Value.Info(
                        $"Startup migration: IsUseDraughtBeer=[{config.IsUseDraughtBeer}], UseVersionWithLoadTTK=[{config.UseVersionWithLoadTTK}] -> enabling UseVersionWithLoadTTK.");
                    config.UseVersionWithLoadTTK = true;
                    return true;
                });

                // Read after TryUpdateConfig returns, since the delegate sets it.
                if (isDraughtBeerWithoutTtk)
                {
                    deps.Log.Value.Info(
                        "Showing draught beer TTK mode startup warning. " +
                        "IsUseDraughtBeer=[True], UseVersionWithLoadTTK=[False].");

                    // Shown on a pool thread so the message box does not hold up startup; its
                    // errors are logged there because the outer catch has already been left.
                    Task.Run(() =>
                    {
                        try
                        {
                            deps.WindowsShower.Value.Show(new OkMessageViewModel(
                                UIResources.Attention,
                                UIResources.DraughtBeerWithoutTtkModeDeprecatedOnStartup));
                        }
                        catch (Exception ex)
                        {
                            deps.Log.Value.Error("Error while showing TTK mode warning.", ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error while startup migration or showing TTK mode warning.", ex);
            }
        }

        private void RunAutoSyncNomenclatureIfNeed(IConfigService configService)
        {
            try
            {
                // A disabled setting is logged and loading is skipped.
                if (!configService.GetConfig().IsAutoSyncNomenclature)
                {
                    deps.Log.Value.Info("Auto sync nomenclature is disabled.");
                    return;
                }

                deps.Log.Value.Info("Load nomenclature on plugin started.");
                deps.NomenclatureSynchronizationManager.Value.LoadNomenclature();
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error while load nomenclature on plugin started.", ex);
            }
        }

        private void NotifyExpiredCertificates()
        {
            try
            {
                deps.Log.Value.Info("Notified expired certificates.");
                deps.CommonNotifications.Value.NotifiedExpiredCertificates();
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error while notified expired certificates.", ex);
            }
        }

        private void CreatePeriodManagersSubscription()
        {
            // Kept in fields as well as pushed because InitializeCreateOsuDocuments needs them
            // after this method returns.
            exchangeManager = new ChestnyZnakExchangeManager(new ChestnyZnakExchangeManagerDependencies(), new Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.ServiceFactory());
            subscriptions.Push(exchangeManager);
            subscriptions.Push(new CleanAlcoholMarkingPluginDbManager(new CleanAlcoholMarkingPluginDbManagerDependencies()));
            creationBeerEgaisWriteOffActsManager = new CreationBeerEgaisWriteOffActsManager(new CreationBeerEgaisWriteOffActsManagerDependencies());
            subscriptions.Push(creationBeerEgaisWriteOffActsManager);
        }

        private void CreateDefaultConfig(IHostTerminalSettings terminal)
        {
            CreateDefaultConfig(terminal, new TerminalsActualizer(new TerminalsActualizerDependencies()));
        }

        internal void CreateDefaultConfig(IHostTerminalSettings terminal, TerminalsActualizer terminalsActualizer)
        {
            // Terminals are read once before the update, and Actualize decides inside
            // TryUpdateConfig whether the config changes; the result is not checked.
            var currentTerminals = terminalsActualizer.GetCurrentTerminals();
            deps.ConfigService.Value.TryUpdateConfig((terminal.Id, terminal.IsMainTerminal), config => terminalsActualizer.Actualize(config, currentTerminals));
        }

        public void Dispose()
        {
            // Cancelling first ends the ping retry before the subscriptions are taken down.
            ctsPingMainTerminal?.Cancel();

            while (subscriptions.Any())
            {
                // Last pushed goes first: on the main terminal external plugin operations, then
                // the volume check manager, the sale-time task and the subscriptions, with the
                // exchange manager last.
                var disposable = subscriptions.Pop();
                try
                {
                    // A RemotingException from one item is swallowed so the rest of the stack is
                    // still disposed.
                    disposable.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    //Возвращаем старый байт код (одно из исключений), что бы всплывало то же самое исключение именно в таком порядке
                    //Как было до внедрения отказоустойчивости
                }
            }
        }
    }
}
