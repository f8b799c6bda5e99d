/*
 * Base bundle of a lazily resolved logger, window shower, keg-tap database operations and plugin
 * operations. The light-alcohol and mark settings bundles extend it and inherit all four members.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface IBaseSettingsAndOperationsDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IWindowsShower> WindowsShower { get; }

        Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }

        Lazy<IPluginOperations> PluginOperations { get; }
    }
}
