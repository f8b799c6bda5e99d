/*
 * Mixes six Lazy services (logger, window shower, config, keg tap and amount operations, strong
 * alcohol sale-by-time manager, plugin operations) with four settings-and-operations objects
 * covering strong alcohol, marks, light alcohol and common settings.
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
		/// Unlike the Lazy members, these four settings-and-operations objects are exposed
		/// directly, so an implementation must have each instance ready when the property is read.
		/// </summary>
		StrongAlcoholSettingsAndOperations StrongAlcoholSettingsAndOperations { get; }
		MarkSettingsAndOperations MarkSettingsAndOperations { get; }
		LightAlcoholSettingsAndOperations LightAlcoholSettingsAndOperations { get; }
		CommonSettingsAndOperations CommonSettingsAndOperations { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
	}
}
