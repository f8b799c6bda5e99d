/*
 * Supplies three Lazy services, namely logger, config service and nomenclature synchronization
 * manager, each obtained through its Value when first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
	public interface ICommonSettingsAndOperationsDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IConfigService> ConfigService { get; }
		Lazy<INomenclatureSynchronizationManager> NomenclatureSynchronizationManager { get; }
	}
}
