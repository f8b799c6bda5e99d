/*
 * Integer input bounds: bottles 0 to 100, volume up to 10000, minimum volume 0 for inventarisation
 * and 1 for open-for-bottling.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Data
{
    internal class CommonConstants
    {
        public const int MinEnterableBottles = 0;
        public const int MinInventarisableEnterableVolume = 0;
        public const int MinOpenForBottlingEnterableVolume = 1;
        public const int MaxEnterableVolume = 10000;
        public const int MaxEnterableBottles = 100;
    }
}
