/*
 * Chooses a registration's lifetime: one shared instance, or one instance per scope.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC
{
    public interface IRegisteredType
    {
        void AsSingleton();

        void PerScope();
    }
}
