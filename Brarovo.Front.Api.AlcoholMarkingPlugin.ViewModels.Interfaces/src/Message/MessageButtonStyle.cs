/*
 * Button styles for message windows; the explicit values fix their integer codes.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message
{
    public enum MessageButtonStyle
    {
        Default = 0,
        Warning = 1,
        Danger = 2,
    }
}
