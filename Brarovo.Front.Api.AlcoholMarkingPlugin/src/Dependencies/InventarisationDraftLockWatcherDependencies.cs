/*
 * Supplies the log and the inventarisation draft database operations to the draft lock watcher.
 * Each is resolved from ContainerService.Instance only when its Value is first read.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
	public class InventarisationDraftLockWatcherDependencies : IInventarisationDraftLockWatcherDependencies
	{
		/// <summary>
		/// Neither Resolve call runs here, so constructing this object never touches the container.
		/// </summary>
		public InventarisationDraftLockWatcherDependencies()
		{
			Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
			InventarisationDraftDbOperations = new Lazy<IInventarisationDraftDbOperations>(() => ContainerService.Instance.Resolve<IInventarisationDraftDbOperations>());
		}

		public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
		public Lazy<IInventarisationDraftDbOperations> InventarisationDraftDbOperations { get; }
	}
}
