/*
 * Sealed exception with an optional message, named for failures in the plugin's custom UI.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class PluginCustomUiException : Exception
    {
       public PluginCustomUiException()
        {
        }

        public PluginCustomUiException(string message) : base(message)
        {
        }
    }
}
