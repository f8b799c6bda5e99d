/*
 * Supplies a single Lazy logger, obtained through its Value when first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface IDbExternalOperationsCallerDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
	}
}
