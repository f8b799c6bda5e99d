using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
	/// <summary>
	/// Плагинные сервисы
	/// </summary>
	public interface IPluginServices
	{
		/// <summary>
		/// Host service lookup by runtime type, for use when the type is only known at run time.
		/// </summary>
		object GetService(Type type);
		/// <summary>
		/// Generic form of the lookup, resolved through the host's extension method.
		/// </summary>
		T GetService<T>();
	}
}
