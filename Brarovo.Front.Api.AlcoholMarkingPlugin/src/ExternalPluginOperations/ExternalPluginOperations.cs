/*
 * Part of a disposable class whose public constructor hands its dependencies, plus the plugin
 * operations object cast to a registrar, to another constructor.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations
{
	public partial class ExternalPluginOperations : IDisposable
	{
		private const int MaxRememberedOperations = 200;
		/// <summary>
		/// Gathers subscriptions so that they can all be disposed together as one.
		/// </summary>
		private readonly CompositeDisposable subscriptions = new CompositeDisposable();
		private readonly IExternalPluginOperationsDependencies deps;
		/// <summary>
		/// Volatile, so a change to this flag on one thread is seen by reads on other threads
		/// without a lock.
		/// </summary>
		private volatile bool isDisposed;

		/// <summary>
		/// The explicit cast throws InvalidCastException if the plugin operations value does not
		/// implement the registrar interface.
		/// </summary>
		public ExternalPluginOperations(IExternalPluginOperationsDependencies deps)
			: this(deps, (IExternalOperationsRegistrar)deps.PluginOperations.Value) { }
	}
}
