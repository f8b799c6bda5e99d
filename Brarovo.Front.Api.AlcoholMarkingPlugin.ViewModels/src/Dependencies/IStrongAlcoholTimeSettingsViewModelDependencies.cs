/*
 * Supplies only the strong alcohol sale-by-time manager, deferred through Lazy until its Value is
 * read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IStrongAlcoholTimeSettingsViewModelDependencies
    {
        Lazy<IStrongAlcoholSaleByTimeManager> StrongAlcoholSaleByTimeManager { get; }
    }
}
