/*
 * Gives the external operations caller helper plugin operations, created on first read of the Lazy
 * Value.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    public interface IExternalOperationsCallerHelperDependencies
    {
        Lazy<IPluginOperations> PluginOperations { get; }
    }
}
