/*
 * Bundles, as Lazy values, the services a cheque task processor needs: a fiscal register helper,
 * configuration, strong-alcohol operations and data operations, and the cocktail volume processor.
 * It also supplies database operations for open bottles, common marks, order sale data, packed
 * beer mark sales, local return volumes and keg taps, plus plugin operations, window display and
 * logging. None is created until its Value is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using System;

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
        /// The Lazy yields a factory delegate; each invocation takes a nullable bool and a Guid and
        /// returns an IWindowViewModelBase.
        /// </summary>
        Lazy<Func<bool?, Guid, IWindowViewModelBase>> OpenForBottlingViewModelFactory { get; }

    }
}
