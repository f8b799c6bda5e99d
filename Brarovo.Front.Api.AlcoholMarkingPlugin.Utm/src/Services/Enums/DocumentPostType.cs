/*
 * Selects which UTM document kind, and therefore which namespace set, a post uses.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums
{
    public enum DocumentPostType
    {
        Cheque,
        ExciseStampAvailability
    }
}
