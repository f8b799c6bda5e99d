using System;
using Brarovo.Front.Api.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
	/// <summary>
	/// Resolves services through the host's PluginContext.Services at call time.
	/// </summary>
	public class PluginServices : IPluginServices
	{
		public object GetService(Type type) => PluginContext.Services.GetService(type);
		/// <summary>
		/// The generic overload goes through the host's GetService&lt;T&gt; extension from
		/// Brarovo.Front.Api.Extensions.
		/// </summary>
		public T GetService<T>() => PluginContext.Services.GetService<T>();
	}
}
