/*
 * Immutable record tying one excise stamp and EAN to a volume; all values come from the
 * constructor and cannot change afterwards.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
    /// <summary>
    /// Информация о бутылках БС, объем которых мы переписали самостоятельно
    /// </summary>
    public sealed class ExciseEanVolume
    {
        public string ExciseStamp { get; }
        public string Ean { get; }

        public decimal Volume { get; }

        public bool IsCocktailsVolume { get; }

        /// <summary>
        /// Arguments are stored unchecked, so null codes or a zero volume pass through unchanged.
        /// </summary>
        public ExciseEanVolume(string exciseStamp, string ean, decimal volume, bool isCocktailsVolume)
        {
            ExciseStamp = exciseStamp;
            Ean = ean;
            Volume = volume;
            IsCocktailsVolume = isCocktailsVolume;
        }
    }
}
