/*
 * Lists the lazily resolved services the plugin holds: logging, configuration, a strong-alcohol
 * sale-by-time manager, strong-alcohol operations and window display. It also supplies
 * nomenclature synchronization, common notifications, plugin operations and inventarisation-draft
 * database operations. CommonNotifications is typed as the concrete class rather than an
 * interface, so any substitute must be that class or derive from it.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface IAlcoholMarkingPluginDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IConfigService> ConfigService { get; }

        Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }

        Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }

        Lazy<IWindowsShower> WindowsShower { get; }

        Lazy<INomenclatureSynchronizationManager> NomenclatureSynchronizationManager { get; }

        Lazy<CommonNotifications> CommonNotifications { get; }

        Lazy<IPluginOperations> PluginOperations { get; }

        Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; }
    }
}
