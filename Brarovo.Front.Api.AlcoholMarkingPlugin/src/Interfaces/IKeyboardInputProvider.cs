/*
 * Declares a keyboard prompt seeded with initial text, returning a string.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces
{
    public interface IKeyboardInputProvider
    {
        string ShowKeyboard(string title, string initialText);
    }
}
