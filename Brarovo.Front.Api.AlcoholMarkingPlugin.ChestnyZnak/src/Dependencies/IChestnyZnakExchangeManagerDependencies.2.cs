/*
 * The exchange manager's collaborators, each exposed as a Lazy. Nothing is obtained until a caller
 * reads Value, so a test double can hand in prebuilt or counting instances.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies
{
    public interface IChestnyZnakExchangeManagerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log {get;}
        
        Lazy<IBarcodeHelper> BarcodeHelper { get; }    
        
        Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        
        Lazy<ICommonMarkDbOperations> CommonMarkDbOperations { get; }
        
        Lazy<IConfigService> ConfigService { get; }
        
        /// <summary>
        /// The implementation fills this from the service factory's property rather than resolving
        /// IDocumentService directly.
        /// </summary>
        Lazy<IDocumentService> DocumentService { get; }
    }
}
