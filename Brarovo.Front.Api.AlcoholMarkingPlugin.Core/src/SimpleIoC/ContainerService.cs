/*
 * Creates the shared Container on the first read of Instance and returns that same one afterwards.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC
{
    public static class ContainerService
    {
        private static IContainer _container;

        public static IContainer Instance => _container ?? (_container = new Container());
    }
}
