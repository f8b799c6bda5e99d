/*
 * Collects fifteen Lazy dependencies: logger, fiscal register helper, config, bottling, strong
 * alcohol, common mark, order sale data, packed beer mark sale, local return volume and strong
 * alcohol data operations, plugin operations, keg tap and amount operations, the cocktail volume
 * processor, the window shower and a view model factory.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
	public interface IChequeTaskProcessorDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IFiscalRegisterHelper> FiscalRegisterHelper { get; }
		Lazy<IConfigService> ConfigService { get; }
		Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
		Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
		Lazy<ICommonMarkDbOperations> CommonMarkOperations { get; }
		Lazy<IOrderSaleDataDbOperations> OrderSaleDataOperations { get; }
		Lazy<IPackedBeerMarkSaleDbOperations> PackedBeerMarkSaleDbOperations { get; }
		Lazy<ILocalReturnVolumeDbOperations> LocalReturnVolumeOperations { get; }
		Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
		Lazy<IPluginOperations> PluginOperations { get; }
		Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
		Lazy<ICocktailVolumeProcessor> CocktailVolumeProcessor { get; }
		Lazy<IWindowsShower> WindowsShower { get; }
		/// <summary>
		/// Lazy over a factory: reading Value yields a Func taking a nullable bool and a Guid and
		/// returning an IWindowViewModelBase, and that Func must still be invoked for each view
		/// model wanted.
		/// </summary>
		Lazy<Func<bool?, Guid, IWindowViewModelBase>> OpenForBottlingViewModelFactory { get; }
	}
}
