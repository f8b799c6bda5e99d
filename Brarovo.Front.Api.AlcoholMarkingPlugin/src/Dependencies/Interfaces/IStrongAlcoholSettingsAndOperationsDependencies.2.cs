/*
 * Extends the base bundle with six Lazy members: config, bottling database operations, strong
 * alcohol operations, sale-by-time manager, strong alcohol data operations and a keyboard
 * provider, giving ten Lazy values with the four inherited ones. The keyboard member is typed
 * IKeyboardInputProvider, not IExtendedKeyboardProvider.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface IStrongAlcoholSettingsAndOperationsDependencies : IBaseSettingsAndOperationsDependencies
	{
		Lazy<IConfigService> ConfigService { get; }
		Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
		Lazy<IStrongAlcoholOperations> StrongAlcoholOperations { get; }
		Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }
		Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
		Lazy<IKeyboardInputProvider> KeyboardProvider { get; }
	}
}
