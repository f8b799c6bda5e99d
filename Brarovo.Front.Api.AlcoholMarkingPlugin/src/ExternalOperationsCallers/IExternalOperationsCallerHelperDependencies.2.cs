/*
 * Supplies a single Lazy plugin operations instance, obtained through its Value when first read.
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
