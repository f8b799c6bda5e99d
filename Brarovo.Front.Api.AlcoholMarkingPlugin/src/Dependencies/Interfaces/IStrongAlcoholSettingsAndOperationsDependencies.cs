/*
 * Extends the base settings-and-operations dependencies with what strong alcohol settings need:
 * configuration, open-for-bottling storage, strong alcohol operations, the sale-by-time manager,
 * strong alcohol data operations and a keyboard, all deferred behind Lazy.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface IStrongAlcoholSettingsAndOperationsDependencies : IBaseSettingsAndOperationsDependencies
    {
        Lazy<IConfigService> ConfigService { get; }
        Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
        Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }
        Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
        /// <summary>
        /// Named KeyboardProvider but typed IKeyboardInputProvider, the plain
        /// title-and-initial-text keyboard rather than the extended one.
        /// </summary>
        Lazy<IKeyboardInputProvider> KeyboardProvider { get; }
    }
}
