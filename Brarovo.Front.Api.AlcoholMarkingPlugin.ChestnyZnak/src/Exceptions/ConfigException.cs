/*
 * Message-only exception type, sealed and internal to this plugin assembly.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Exceptions
{
    internal sealed class ConfigException: Exception
    {
        public ConfigException(string message): base(message)
        {
        }
    }
}
