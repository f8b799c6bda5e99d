/*
 * Supplies lazily resolved logging, a barcode helper, configuration, keg-tap database operations,
 * window display and plugin operations. Each Lazy member defers creating its service until Value
 * is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface IDraughtBeerOperationsDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IBarcodeHelper> BarcodeHelper { get; }

        Lazy<IConfigService> ConfigService { get; }

        Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }

        Lazy<IWindowsShower> WindowsShower { get; }

        Lazy<IPluginOperations> PluginOperations { get; }
    }
}
