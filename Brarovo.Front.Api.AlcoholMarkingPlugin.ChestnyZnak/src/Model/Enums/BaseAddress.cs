/*
 * Selects which of two base URLs, V3 or V4, a call targets.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums
{
    public enum BaseAddress
    {
        V3,
        V4
    }
}
