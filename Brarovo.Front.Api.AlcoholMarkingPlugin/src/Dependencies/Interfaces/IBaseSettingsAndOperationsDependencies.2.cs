/*
 * Base bundle of four Lazy services, namely logger, window shower, keg tap and amount database
 * operations and plugin operations, extended by the light alcohol, mark and strong alcohol
 * settings dependency interfaces.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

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
