/*
 * Sealed exception that must be given a message; no parameterless constructor exists.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class ConfigException : Exception
    {
        public ConfigException(string message) : base(message)
        {
        }
    }
}
