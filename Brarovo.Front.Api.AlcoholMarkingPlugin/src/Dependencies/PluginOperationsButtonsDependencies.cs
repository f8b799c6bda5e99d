/*
 * Gathers what the plugin operations buttons need: logging, windows, configuration, keg database
 * operations, the strong alcohol sale-by-time manager, plugin operations and four
 * settings-and-operations objects. The interface-typed services are Lazy and are looked up in
 * ContainerService.Instance on first use. The four settings-and-operations objects are resolved
 * immediately when this object is built, so those four concrete classes must already be resolvable
 * before construction.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class PluginOperationsButtonsDependencies : IPluginOperationsButtonsDependencies
    {
        public PluginOperationsButtonsDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(()=> ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            WindowsShower = new Lazy<IWindowsShower>(()=> ContainerService.Instance.Resolve<IWindowsShower>());
            ConfigService = new Lazy<IConfigService>(()=> ContainerService.Instance.Resolve<IConfigService>());
            KegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(()=> ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
            StrongAlcoholSaleByTimeManager = new Lazy<IStrongAlcoholSaleByTimeManager>(()=> ContainerService.Instance.Resolve<IStrongAlcoholSaleByTimeManager>());
            // These four lookups run during the constructor, in this order. If any of them throws,
            // the constructor throws and no instance is created, unlike the Lazy members, whose
            // failures surface only on a Value read.
            StrongAlcoholSettingsAndOperations = ContainerService.Instance.Resolve<StrongAlcoholSettingsAndOperations>();
            MarkSettingsAndOperations = ContainerService.Instance.Resolve<MarkSettingsAndOperations>();
            LightAlcoholSettingsAndOperations = ContainerService.Instance.Resolve<LightAlcoholSettingsAndOperations>();
            CommonSettingsAndOperations = ContainerService.Instance.Resolve<CommonSettingsAndOperations>();
            PluginOperations = new Lazy<IPluginOperations>(()=> ContainerService.Instance.Resolve<IPluginOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IWindowsShower> WindowsShower { get; }
        public Lazy<IConfigService> ConfigService { get; }

        public Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }

        public Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }
        /// <summary>
        /// Plain properties holding the instances resolved in the constructor, so callers use them
        /// directly without Value.
        /// </summary>
        public StrongAlcoholSettingsAndOperations StrongAlcoholSettingsAndOperations { get; }
        public MarkSettingsAndOperations MarkSettingsAndOperations { get; }
        public LightAlcoholSettingsAndOperations LightAlcoholSettingsAndOperations { get; }
        public CommonSettingsAndOperations CommonSettingsAndOperations { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
    }
}
