/*
 * Reports whether the host application's version is 9.6 or newer; empty, developer-build or
 * unparseable version strings count as supported.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    using System;

    using Brarovo.Front.Api;

    internal static class FrontVersionCompatibilityHelper
    {
        private const string DeveloperBuild = "[developer build]";

        private static readonly Version MinimumUnsupportedFrontVersion = new Version(9, 6);

        public static bool IsCurrentFrontVersionUnsupported()
        {
            var applicationVersion = PluginContext.Integration.GetApplicationVersion();
            if (string.IsNullOrWhiteSpace(applicationVersion) || applicationVersion == DeveloperBuild)
            {
                return false;
            }

            if (!Version.TryParse(applicationVersion, out var parsedVersion))
            {
                return false;
            }

            // Build and revision are dropped, so 9.6.3 compares as 9.6 and returns true, while
            // 9.5.9 compares as 9.5 and returns false.
            return new Version(parsedVersion.Major, parsedVersion.Minor) >= MinimumUnsupportedFrontVersion;
        }
    }
}
