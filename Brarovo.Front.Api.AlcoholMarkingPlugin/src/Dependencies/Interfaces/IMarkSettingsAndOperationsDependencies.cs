/*
 * Extends the base settings bundle with lazily resolved configuration, common mark database
 * operations, a barcode helper and the ChestnyZnak exchange manager. Implementers must also supply
 * the four inherited base members.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface IMarkSettingsAndOperationsDependencies : IBaseSettingsAndOperationsDependencies
    {
        Lazy<IConfigService> ConfigService { get; }

        Lazy<ICommonMarkDbOperations> CommonMarkOperations { get; }

        Lazy<IBarcodeHelper> BarcodeHelper { get; }

        Lazy<IChestnyZnakExchangeManager>  ChestnyZnakExchangeManager { get; }
    }
}
