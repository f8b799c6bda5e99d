#pragma warning disable
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;

[ExcludeFromCodeCoverage()]
[GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.5.107.25444")]
internal static class ThisAssembly
{
    /// <summary>Gets a data timestamp that approximates when the last modification to the git repo took place, as the number of ticks since 12:00 AM Jan 1, 0001 in UTC with no offset.</summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639149494530000000, global::System.DateTimeKind.Utc);

    /// <summary>The configruation used to build this binary.</summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>Gets the default version for the assembly being compiled.</summary>
    internal const string AssemblyInformationalVersion = "1.0.461+b0b26d7033";

    /// <summary>Gets the default version for the assembly being compiled.</summary>
    internal const string AssemblyVersion = "1.0.0.0";

    /// <summary>Gets the default version for the file being compiled.</summary>
    internal const string AssemblyFileVersion = "1.0.461.45234";

    /// <summary>Gets the title of the assembly.</summary>
    internal const string AssemblyTitle = "Brarovo.Front.Api.AlcoholMarkingPlugin";

    /// <summary>Gets the default namespace for the project.</summary>
    /// <remarks>
    /// This may not always match the <see cref="AssemblyName"/> when the csproj
    /// specifies an MSBuild <c>RootNamespace</c> property that doesn't match the assembly name.
    /// </remarks>
    internal const string RootNamespace = "Brarovo.Front.Api.AlcoholMarkingPlugin";

    /// <summary>Gets the name of the assembly.</summary>
    internal const string AssemblyName = "Brarovo.Front.Api.AlcoholMarkingPlugin";

    /// <summary>Gets the full 40-character commit SHA-1 hash.</summary>
    internal const string GitCommitId = "b0b26d7033729cf4f5982d26ec36cf8c16b1ef37";

    /// <summary>Gets a value indicating whether this build is at the tip of the pre-release version (instead of a future commit).</summary>
    internal const bool IsPrerelease = false;

    /// <summary>Gets a value indicating whether this build is at the tip of the public release version (instead of a future commit).</summary>
    internal const bool IsPublicRelease = false;
}
