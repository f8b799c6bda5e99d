/*
 * Gives product editing a plugin log and strong alcohol data operations, each behind Lazy and
 * built on its first Value read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface IEditProductViewModelDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        
        Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
    }
}
