/*
 * Contract pairing a bottle name with a volume that may be unset.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data
{
    public interface IInventariseBottleVolume
    {
        string BottleName { get; set; }
        int? Volume { get; set; }
    }
}
