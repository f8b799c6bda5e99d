/*
 * Extends BaseSettingsAndOperationsDependencies with lazily resolved configuration, bottling data,
 * strong alcohol operations, sale-by-time manager, data operations, plugin operations and a
 * keyboard provider. The base constructor runs before these assignments. Each member defers its
 * ContainerService.Instance lookup to its first Value read, so constructing this holder never
 * calls Resolve for these members.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class StrongAlcoholSettingsAndOperationsDependencies : BaseSettingsAndOperationsDependencies, IStrongAlcoholSettingsAndOperationsDependencies
    {
        public StrongAlcoholSettingsAndOperationsDependencies()
        {
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            // Holding services such as IStrongAlcoholOperations behind Lazy postpones their
            // construction, and anything that construction resolves, until a caller reads Value,
            // rather than doing it when this holder is created.
            StrongAlcoholOperations = new Lazy<IStrongAlcoholOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholOperations>());
            StrongAlcoholSaleByTimeManager = new Lazy<IStrongAlcoholSaleByTimeManager>(() => ContainerService.Instance.Resolve<IStrongAlcoholSaleByTimeManager>());
            StrongAlcoholDataOperations = new Lazy<IStrongAlcoholDataOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholDataOperations>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());            
            // As with the extended keyboard provider elsewhere, only IViewManager comes from the
            // container. A fresh ViewManagerKeyboardProvider wrapping it is created once per
            // holder on first access.
            KeyboardProvider = new Lazy<IKeyboardInputProvider>(() => new ViewManagerKeyboardProvider(ContainerService.Instance.Resolve<IViewManager>()));
        }

        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
        public Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }
        public Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
        public Lazy<IKeyboardInputProvider> KeyboardProvider { get; }
    }
}
