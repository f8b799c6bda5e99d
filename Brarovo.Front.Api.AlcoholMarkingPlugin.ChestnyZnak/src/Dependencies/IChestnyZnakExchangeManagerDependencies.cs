/*
 * Contract for the exchange manager's lazily obtained collaborators: logger, barcode helper,
 * keg/tap and common mark database operations, config service and document service. Another
 * implementation can be supplied in place of the default.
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
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IBarcodeHelper> BarcodeHelper { get; }
        Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
        Lazy<ICommonMarkDbOperations> CommonMarkDbOperations { get; }
        Lazy<IConfigService> ConfigService { get; }
        Lazy<IDocumentService> DocumentService { get; }
    }
}
