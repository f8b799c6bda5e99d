/*
 * Supplies lazily resolved logging, configuration and the nomenclature synchronization manager;
 * each is constructed only when its Value is first read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces
{
    public interface ICommonSettingsAndOperationsDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IConfigService> ConfigService { get; }

        Lazy<INomenclatureSynchronizationManager> NomenclatureSynchronizationManager { get; }
    }
}
