/*
 * Supplies a single Lazy logger, obtained through its Value when first needed.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface IConfigExternalOperationsCallerDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
	}
}
