/*
 * Supplies only the keg tap and amount database operations, wrapped in Lazy for deferred creation.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public interface ILightAlcoholSettingsViewModelDependencies
    {
        Lazy<IKegTapAndAmountDbOperations> KegTapAndAmountDbOperations { get; }
    }
}
