using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// The plug-in keeps one static container, so the tests that fill it run one after another.
    /// </summary>
    [CollectionDefinition("Container", DisableParallelization = true)]
    public sealed class ContainerCollection
    {
    }
}
