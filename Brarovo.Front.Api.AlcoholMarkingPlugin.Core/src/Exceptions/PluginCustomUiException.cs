/*
 * Exception type for plugin custom UI errors, created with or without a message.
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
