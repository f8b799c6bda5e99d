/*
 * Gives the exchange manager six collaborators: logger, barcode helper, keg tap/amount and common
 * mark database operations, config service and document service. Each one sits behind a Lazy that
 * resolves from ContainerService.Instance on its first Value read. Building the object asks the
 * container for nothing, so these can be created before the plugin's registrations are finished.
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
            // Every factory below runs at most once per instance. Another instance resolves again,
            // and gets whatever the container hands out for that type.
            Log = new Lazy< ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve< ILogAlcoholMarkingPlugin>());
            BarcodeHelper = new Lazy< IBarcodeHelper>(() => ContainerService.Instance.Resolve< IBarcodeHelper>());
            KegTapAndAmountDbOperations = new Lazy< IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve< IKegTapAndAmountDbOperations>());
            CommonMarkDbOperations = new Lazy< ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve< ICommonMarkDbOperations>());
            ConfigService = new Lazy< IConfigService>(() => ContainerService.Instance.Resolve< IConfigService>());
            // The document service is not resolved on its own. The factory is resolved and its
            // DocumentService property is read, and only that result is kept.
            DocumentService = new Lazy< IDocumentService>(() => ContainerService.Instance.Resolve< IServiceFactory>().DocumentService);
        }

        public Lazy< ILogAlcoholMarkingPlugin> Log {get;}

        public Lazy< IBarcodeHelper> BarcodeHelper { get; }    
        
        public Lazy< IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        
        public Lazy< ICommonMarkDbOperations> CommonMarkDbOperations { get; }
        
        public Lazy< IConfigService> ConfigService { get; }
        
        public Lazy< IDocumentService> DocumentService { get; }
    }
}
