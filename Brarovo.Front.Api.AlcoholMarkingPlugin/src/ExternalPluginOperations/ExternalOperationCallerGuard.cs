using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations
{
    internal static class ExternalOperationCallerGuard
    {
        // The name and the module id of this very plugin - the MyPluginModuleId property is not usable,
        //  because it goes through the external-call check itself.
        private const string OwnPluginNameBase = "Brarovo.Front.Api.AlcoholMarkingPlugin";
        private const int OwnPluginModuleId = AlcoholMarkingPlugin.ModuleId;

        // Waiter server calls the external operations; the ids and the plugin name are the only
        //  identification of the caller available in IExternalCallerData.
        internal const int WaiterModuleId = 19043118;
        private const string WaiterPluginName = "WaiterServer";

        // The only operations, which Waiter server is allowed to call. The rest of the external
        //  operations are for the front plugins only (not for a web client), so it is denied to
        //  any other caller.
        private static readonly HashSet<string> WaiterAllowedOperations = new HashSet<string>(StringComparer.Ordinal)
        {
            "GetMarkingUsageFlagsJson",
            "GetAllKegTapsJson",
            "GetAllMenuItemProductInfosJson",
        };

        /// <summary>
        /// Remembers the last 200 denied-call keys, so a repeated denial is not logged again.
        /// </summary>
        private static readonly LastLoggedValues loggedDeniedCalls = new LastLoggedValues(200);
        private static ILogAlcoholMarkingPlugin log;

        // Enforcement switch. Initial value is set from the plugin config (BlockForeignExternalCalls)
        //  right after the config is loaded. While it is false (observation period) the denied
        //  calls are only logged, so the real caller can be identified.
        internal static bool BlockForeignCalls { get; set; } = true;

        internal static ILogAlcoholMarkingPlugin Log
        {
            get
            {
                return log;
            }
            // A new log clears the remembered denials, so they are logged again to the new log.
            set
            {
                log = value;
                loggedDeniedCalls.Clear();
            }
        }

        internal static bool IsCallerAllowed(string callerPluginName, int callerPluginModuleId, string operationName)
        {
            // The plugin itself may call any operation, including under a versioned name.
            if (callerPluginModuleId == OwnPluginModuleId && IsNameMatch(OwnPluginNameBase, callerPluginName))
                return true;

            // The Waiter needs all three to match: the exact module id, the case-sensitive name
            // and a listed operation (ordinal).
            return callerPluginModuleId == WaiterModuleId &&
                string.Equals(callerPluginName, WaiterPluginName, StringComparison.Ordinal) &&
                WaiterAllowedOperations.Contains(operationName);
        }

        internal static void EnsureCallerAllowed(string callerPluginName, int callerPluginModuleId, string operationName)
        {
            if (IsCallerAllowed(callerPluginName, callerPluginModuleId, operationName))
                return;

            var callerDescription = $"plugin '{callerPluginName}' (moduleId: {callerPluginModuleId})";
            var message = $"External operation '{operationName}' would be denied (observation mode): {callerDescription} " +
                $"is not allowed to call AlcoholMarkingPlugin operations.";

            if (BlockForeignCalls)
                message = $"External operation '{operationName}' is denied: {callerDescription} " +
                    $"is not allowed to call AlcoholMarkingPlugin operations.";

            // The key includes the mode, so the same call is logged again after BlockForeignCalls
            // changes.
            var callDescriptionForDedup = $"{callerPluginName}|{callerPluginModuleId}|{operationName}|{BlockForeignCalls}";
            if (loggedDeniedCalls.IsChanged(callDescriptionForDedup, string.Empty))
                Log?.Warn(message + " (the same denied call is not repeated in the log)");

            // In observation mode the method returns after logging, and the call goes ahead.
            if (BlockForeignCalls)
                throw new ExternalCallerDeniedException(message);
        }

        // Matches plugin name base plus an optional version suffix: a separator ('.' or '-'),
        //  an optional 'v' or 'V' and a digit: "Name", "Name.4", "Name-v4".
        //  Deliberately not a prefix check - another name, which only begins with the same
        //  characters, must not match.
        private static bool IsNameMatch(string nameBase, string derivedName)
        {
            // A null or empty name never matches.
            if (string.IsNullOrEmpty(derivedName) || derivedName.Length < nameBase.Length ||
                !derivedName.StartsWith(nameBase, StringComparison.OrdinalIgnoreCase))
                return false;

            var versionSuffix = derivedName.Remove(0, nameBase.Length);
            // "Name.4": '.' is the separator and then a digit, so it matches. "Name-v4" also
            // matches. "NameX", "Name." and "Name.v" do not. Only the first digit is checked, and
            // what follows it is not inspected.
            for (var i = 0; i < versionSuffix.Length; i++)
            {
                var c = versionSuffix[i];
                var separatorCharacter = i == 0 && (c == '.' || c == '-');
                var versionCharacter = i == 1 && (c == 'v' || c == 'V');
                if (!separatorCharacter && !versionCharacter)
                    return i > 0 && char.IsDigit(c);
            }

            // The name without any version suffix at all is also allowed.
            return versionSuffix.Length == 0;
        }
    }

    /// <summary>
    /// Thrown only while BlockForeignCalls is true.
    /// </summary>
    internal sealed class ExternalCallerDeniedException : Exception
    {
        public ExternalCallerDeniedException(string message) : base(message)
        {
        }
    }
}
