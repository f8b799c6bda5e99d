/*
 * Routed event arguments that carry a WindowsInput virtual key code, fixed at construction so
 * every handler along the route reads the same key.
 */
using System.Windows;
using WindowsInput.Native;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Keyboard
{
    public class VirtualKeyTypedRoutedEventArgs : RoutedEventArgs
    {
        public VirtualKeyCode Key { get; }

        public VirtualKeyTypedRoutedEventArgs(RoutedEvent routedEvent, object source, VirtualKeyCode key)
            : base(routedEvent, source)
        {
            Key = key;
        }
    }
}
