/*
 * Bundles the services a cheque task processor uses into one object of Lazy wrappers, so building
 * it resolves nothing from the container. Each wrapper calls ContainerService.Instance.Resolve the
 * first time its Value is read and then keeps that result. Registrations therefore only need to
 * exist before the first read, not before construction. The view model factory is the one
 * exception: it is built directly instead of resolved, and it yields a new
 * OpenForBottlingViewModel on every call.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public class ChequeTaskProcessorDependencies : IChequeTaskProcessorDependencies
    {
        /// <summary>
        /// Only assigns the wrappers and runs no factory here, so the constructor cannot fail on a
        /// missing registration. Such a failure shows up later, at the first Value read of the
        /// affected property. Because these Lazy instances use the default thread-safe mode, that
        /// exception is cached and thrown again on every later read.
        /// </summary>
        public ChequeTaskProcessorDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            FiscalRegisterHelper = new Lazy<IFiscalRegisterHelper>(() => ContainerService.Instance.Resolve<IFiscalRegisterHelper>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            OpenForBottlingDbOperations = new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
            StrongAlcoholOperations = new Lazy<IStrongAlcoholOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholOperations>());
            CommonMarkOperations = new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
            OrderSaleDataOperations = new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());
            PackedBeerMarkSaleDbOperations = new Lazy<IPackedBeerMarkSaleDbOperations>(() => ContainerService.Instance.Resolve<IPackedBeerMarkSaleDbOperations>());
            LocalReturnVolumeOperations = new Lazy<ILocalReturnVolumeDbOperations>(() => ContainerService.Instance.Resolve<ILocalReturnVolumeDbOperations>());
            StrongAlcoholDataOperations = new Lazy<IStrongAlcoholDataOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholDataOperations>());
            PluginOperations = new Lazy<IPluginOperations>(() => ContainerService.Instance.Resolve<IPluginOperations>());
            KegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
            CocktailVolumeProcessor = new Lazy<ICocktailVolumeProcessor>(() => ContainerService.Instance.Resolve<ICocktailVolumeProcessor>());
            WindowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
            // The Lazy caches only the delegate, not a view model. Each invocation, such as
            // factory.Value(true, orderId), constructs a fresh OpenForBottlingViewModel from the
            // given nullable flag and order id, without going through the container.
            OpenForBottlingViewModelFactory = new Lazy<Func<bool?, Guid, IWindowViewModelBase>>(() => (isCocktail, orderId) => new OpenForBottlingViewModel(isCocktail, orderId));
        }

        #region Implementation of IChequeTaskProcessorDependencies

        /// <summary>
        /// These properties are getter-only, so the wrappers set in the constructor can't be
        /// replaced. Callers reach a service through Value, which triggers its resolution on first
        /// use.
        /// </summary>
        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IFiscalRegisterHelper> FiscalRegisterHelper { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        public Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
        public Lazy<ICommonMarkDbOperations> CommonMarkOperations { get; }
        public Lazy<IOrderSaleDataDbOperations> OrderSaleDataOperations { get; }
        public Lazy<IPackedBeerMarkSaleDbOperations> PackedBeerMarkSaleDbOperations { get; }
        public Lazy<ILocalReturnVolumeDbOperations> LocalReturnVolumeOperations { get; }
        public Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
        public Lazy<IPluginOperations> PluginOperations { get; }
        public Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        public Lazy<ICocktailVolumeProcessor> CocktailVolumeProcessor { get; }
        public Lazy<IWindowsShower> WindowsShower { get; }
        public Lazy<Func<bool?, Guid, IWindowViewModelBase>> OpenForBottlingViewModelFactory { get; }

        #endregion
    }
}
