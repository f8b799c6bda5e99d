/*
 * Bundles the exchange manager's six collaborators, each wrapped in a Lazy. Each Lazy asks
 * ContainerService.Instance for its service only when Value is first read. This object can
 * therefore be built before those services are registered, and each one is resolved at most once
 * per instance.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public class ChestnyZnakExchangeManagerDependencies : IChestnyZnakExchangeManagerDependencies
    {
        public ChestnyZnakExchangeManagerDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            BarcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
            KegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
            CommonMarkDbOperations = new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
            ConfigService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
            // The document service is not resolved directly like the others. The container
            // supplies IServiceFactory, and that factory's DocumentService property is read, so
            // the instance is whatever the factory returns.
            DocumentService = new Lazy<IDocumentService>(() => ContainerService.Instance.Resolve<IServiceFactory>().DocumentService);
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IBarcodeHelper> BarcodeHelper { get; }
        public Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        public Lazy<ICommonMarkDbOperations> CommonMarkDbOperations { get; }
        public Lazy<IConfigService> ConfigService { get; }
        public Lazy<IDocumentService> DocumentService { get; }
    }
}
