/*
 * One terminal row: its name, a settable enabled flag and an IsInteractive flag.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.NotificationTerminals
{
    public interface ITerminalItemViewModel
    {
        string Name { get; }
        bool IsEnabled { get; set; }
        bool IsInteractive { get; }
    }
}
