/*
 * Routed event arguments that carry the text of a typed character, stored exactly as passed,
 * including null.
 */
using System.Windows;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Keyboard
{
    public class CharacterTypedRoutedEventArgs : RoutedEventArgs
    {
        public string Text { get; }

        public CharacterTypedRoutedEventArgs(RoutedEvent routedEvent, object source, string text)
            : base(routedEvent, source)
        {
            Text = text;
        }
    }
}
