/*
 * Supplies a lazily created logger and plugin operations, each built only when its Value is first
 * read.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public interface IStrongAlcoholOrderVolumeValidatorDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        Lazy<IPluginOperations> PluginOperations { get; }
    }
}
