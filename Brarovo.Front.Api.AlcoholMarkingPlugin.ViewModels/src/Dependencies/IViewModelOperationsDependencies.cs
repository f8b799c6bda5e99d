/*
 * Bundles config service, plugin log, open-for-bottling database operations and strong alcohol
 * data operations, each as Lazy, so implementations can postpone getting every service until a
 * caller reads its Value.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IViewModelOperationsDependencies
    {
        Lazy<IConfigService> ConfigService { get; }
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations { get; }
        Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
    }
}
