/*
 * Supplies six Lazy services: logger, barcode helper, config, keg tap and amount database
 * operations, window shower and plugin operations. Each member is Lazy, so an implementation can
 * hand over services whose resolution is deferred until the consumer reads Value.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers;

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
