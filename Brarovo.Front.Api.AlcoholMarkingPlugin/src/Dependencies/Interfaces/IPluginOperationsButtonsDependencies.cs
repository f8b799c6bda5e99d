/*
 * Groups the services the operation buttons draw on into one object: logging, window display,
 * configuration, keg tap and amount storage, the strong alcohol sale-by-time manager, the four
 * settings-and-operations objects and the plugin operations. Each Lazy member is created only when
 * its Value is first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface IPluginOperationsButtonsDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IWindowsShower> WindowsShower { get; }
        Lazy<IConfigService> ConfigService { get; }
        Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }
        /// <summary>
        /// These four are plain references rather than Lazy wrappers, so they must already exist
        /// when an implementation is constructed.
        /// </summary>
        StrongAlcoholSettingsAndOperations StrongAlcoholSettingsAndOperations { get; }
        MarkSettingsAndOperations MarkSettingsAndOperations { get; }
        LightAlcoholSettingsAndOperations LightAlcoholSettingsAndOperations { get; }
        CommonSettingsAndOperations CommonSettingsAndOperations { get; }
        Lazy<IPluginOperations> PluginOperations { get; }
    }
}
