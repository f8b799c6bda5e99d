/*
 * Supplies a single Lazy logger; consumers obtain the instance by reading its Value when first
 * needed.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface INomenclatureSynchronizationOperationsCallerDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
	}
}
