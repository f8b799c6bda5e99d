/*
 * Writes an info log line naming a pressed button, taking the title either directly or from
 * UIResources by resource name. The log comes from a replaceable factory that resolves it from the
 * container on every call by default.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
	public static class PluginButtonPressLogger
	{
		/// <summary>
		/// Internal and settable so another log source can be swapped in, and ResetLogFactory puts
		/// the container lookup back; if the factory returns null, nothing is logged.
		/// </summary>
		internal static Func<ILogAlcoholMarkingPlugin> LogFactory { get; set; } = CreateDefaultLogFactory;

		internal static void ResetLogFactory() => LogFactory = CreateDefaultLogFactory;

		private static ILogAlcoholMarkingPlugin CreateDefaultLogFactory() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>();

		public static void LogPressedButton(string buttonTitle)
		{
			var log = LogFactory();
			if(log == null)
				return;
			log.Info("Pressed \"" + buttonTitle + "\".");
		}

		public static void LogPressedButtonByResourceName(string resourceName)
		{
			// A missing or empty title is skipped, and any exception from the lookup or the
			// logging is swallowed. For example, "Pay" logs: Pressed "Pay".
			try
			{
				var buttonTitle = UIResources.ResourceManager.GetString(resourceName);
				if(string.IsNullOrEmpty(buttonTitle))
					return;
				LogPressedButton(buttonTitle);
			}
			catch
			{
				//ignored
			}
		}
	}
}
