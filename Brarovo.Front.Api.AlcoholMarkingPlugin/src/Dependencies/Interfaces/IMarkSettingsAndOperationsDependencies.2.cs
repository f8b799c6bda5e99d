/*
 * Extends the base bundle with Lazy config, common mark operations, barcode helper and ChestnyZnak
 * exchange manager, so implementers provide eight Lazy members in total, including the four
 * inherited ones.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
	public interface IMarkSettingsAndOperationsDependencies : IBaseSettingsAndOperationsDependencies
	{
		Lazy<IConfigService> ConfigService { get; }
		Lazy<ICommonMarkDbOperations> CommonMarkOperations { get; }
		Lazy<IBarcodeHelper> BarcodeHelper { get; }
		Lazy<IChestnyZnakExchangeManager> ChestnyZnakExchangeManager { get; }
	}
}
