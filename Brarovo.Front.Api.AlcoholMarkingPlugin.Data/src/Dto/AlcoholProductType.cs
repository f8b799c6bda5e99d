/*
 * Classifies a product as beer or liquor; the values are implicit (0 and 1), so reordering members
 * changes their numbers.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
    public enum AlcoholProductType
    {
        Beer,
        Liquor
    }
}
