/*
 * Supplies a Lazy logger and Lazy inventarisation draft database operations; each is obtained
 * through its Value only when a consumer first reads it.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public interface IInventarisationDraftLockWatcherDependencies
	{
		Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; }
	}
}
