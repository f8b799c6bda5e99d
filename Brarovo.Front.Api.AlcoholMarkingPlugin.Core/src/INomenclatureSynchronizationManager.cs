/*
 * Contract for loading nomenclature; LoadNomenclature returns an integer result.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public interface INomenclatureSynchronizationManager
    {
        int LoadNomenclature();
    }
}
